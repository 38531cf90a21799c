/*
 * Callback contract that IMgmtServer names for pushing request results, progress and keep-alive
 * replies back to the requester; every call is one-way, so the server never waits for a response.
 */
using System.ServiceModel;

namespace LtfsMgmtLib.Requester
{
    public interface IMgmtRequester
    {
        #region One-way methods

        [OperationContract(IsOneWay = true)]
        void PostResult(LtfsMgmtLib.Requests.CMgmtRequest roResult);

        [OperationContract(IsOneWay = true)]
        void PostProgress(LtfsMgmtLib.Requests.CMgmtRequest roResult);

        [OperationContract(IsOneWay = true)]
        void ReplyKeepAlive(int nToken);

        #endregion
    }
}
