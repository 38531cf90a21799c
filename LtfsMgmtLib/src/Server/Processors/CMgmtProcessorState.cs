using LtfsMgmtLib.Requests;

namespace LtfsMgmtLib.Server.Processors {
    /// <summary>
    /// What a processor works on: the request and the service's management state.
    /// </summary>
    internal class CMgmtProcessorState
    {
        public CMgmtProcessorState( CMgmtRequest roRequest, CMgmtState roMgmtState )
        {
            Request = roRequest;
            MgmtState = roMgmtState;
        }

        public CMgmtRequest Request { get; private set; }
        public CMgmtState MgmtState { get; private set; }
    }
}
