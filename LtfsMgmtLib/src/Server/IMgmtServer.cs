using System.ServiceModel;

namespace LtfsMgmtLib.Server
{
    /// <summary>
    /// Error code used by the Drive Interface class
    /// ERROR_BASE is the basis for the error code to avoid conflict
    /// the error cod under ERROR_BASE ranges from 0x5100 to 0x5200
    /// </summary>
    public enum EDriveInterfaceErrorCode
    {
        ERROR_BASE = 0x5100,
        NEEDINIT,
        NOMEDIA,
        NOT_SUPPORT,
        NOT_FOUND,
        NOT_VALID,
        BECOMING_READY,
        READY_TRANSITION
    }

    /// <summary>
    /// The server interface. Client should create the correct interface proxy implementation.
    /// </summary>
    [ServiceContract(SessionMode=SessionMode.Required,
                     CallbackContract = typeof(LtfsMgmtLib.Requester.IMgmtRequester))]
    public interface IMgmtServer
    {
        [OperationContract(IsOneWay=true)]
        void PostRequest(LtfsMgmtLib.Requests.CMgmtRequest roRequest);

        [OperationContract(IsOneWay = true)]
        void KeepAlive(LtfsMgmtLib.Requester.CRequesterID roRequester, int nToken);
    }
}
