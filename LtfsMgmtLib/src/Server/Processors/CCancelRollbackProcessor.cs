/*
 * Handles a cancel-rollback request by remounting the medium on the SE device, posting progress
 * before and after the mount. On release it frees the device lock twice.
 */
using LtfsMgmtLib.Requests;

namespace LtfsMgmtLib.Server.Processors
{
    class CCancelRollbackProcessor : CSeMgmtProcessor
    {
        /// <summary>
        /// Hides the base Request with a typed view; the cast throws if the request is of another
        /// type.
        /// </summary>
        public new CCancelRollbackRequest Request
        {
            get { return (CCancelRollbackRequest)base.Request; }
        }

        public static CMgmtProcessor Create()
        {
            return new CCancelRollbackProcessor();
        }

        protected override void ReleaseLock()
        {
            CLtfsDevice roDevice = MgmtState.DeviceMap.GetDeviceByDriveLetter(Request.DriveLetter);

            MgmtState.DeviceLockMap.ReleaseLock(roDevice.DottedScsiNotation, Request.RequesterID);
            MgmtState.DeviceLockMap.ReleaseLock(roDevice.DottedScsiNotation, Request.RequesterID); // 最底部を除去するためもう一回
        }
        protected override void MainProcess()
        {
            PostProgress(CMgmtRequest.EProgress.MEDIUM_MOUNTING, null);
            m_roLtfsSeDevice.MountMedium();

            // Posted only if MountMedium returns without throwing.
            PostProgress(CMgmtRequest.EProgress.MEDIUM_MOUNTED, null);
        }
    }
}
