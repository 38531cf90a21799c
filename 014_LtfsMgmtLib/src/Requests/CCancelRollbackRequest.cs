using System.Runtime.Serialization;
using LtfsMgmtLib.Base;

namespace LtfsMgmtLib.Requests
{
    /// <summary>Rollback キャンセルを実行するリクエスト情報です。</summary>
    [DataContract]
    public class CCancelRollbackRequest : CMgmtRequest
    {

    }
}
