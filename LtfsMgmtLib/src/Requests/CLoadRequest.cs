using System.Runtime.Serialization;

namespace LtfsMgmtLib.Requests
{
    //=========================================
    /// <summary>
    /// テープのロード要求
    /// </summary>
    //=========================================
    [DataContract]
    public class CLoadRequest : CMgmtRequest
    {
    }
}
