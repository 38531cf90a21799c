/*
 * Server-side processor for a load request: Create supplies a new instance as a CMgmtProcessor,
 * and MainProcess mounts the medium on the device, posting progress before and after. The Request
 * property casts the base request, so it throws when that request is not a CLoadRequest.
 */
using LtfsMgmtLib.Requests;

namespace LtfsMgmtLib.Server.Processors {
    class CLoadProcessor : CSeMgmtProcessor {
        //////////////////////////////////////////////////
        // properties
        //////////////////////////////////////////////////
        public CLoadRequest Request {
            get {
                return (CLoadRequest)base.Request;
            }
        }


        //////////////////////////////////////////////////
        // class methods
        //////////////////////////////////////////////////
        public static CMgmtProcessor Create() {
            CMgmtProcessor    roMgmtProcessor;
            roMgmtProcessor = new CLoadProcessor();
            return roMgmtProcessor;
        }

        //////////////////////////////////////////////////
        // methods
        //////////////////////////////////////////////////
        // This executes in another thread
        protected override void MainProcess() {
            // MEDIUM_MOUNTED is posted only after MountMedium returns; if mounting throws, the
            // second progress is never sent.
            PostProgress( CMgmtRequest.EProgress.MEDIUM_MOUNTING );
            m_roLtfsSeDevice.MountMedium();
            PostProgress( CMgmtRequest.EProgress.MEDIUM_MOUNTED );
        }
    }
}
