using System.Runtime.Serialization;

namespace LtfsMgmtLib.Requests
{
    /// <summary>Rollback キャンセルを実行するリクエスト情報です。</summary>
    [DataContract]
    public class CCancelRollbackRequest : CMgmtRequest
    {

    }
}
