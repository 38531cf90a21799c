/*
 * Rolls an SE medium back to the requested generation, optionally erasing newer generations, then
 * mounts it again. Progress is posted around each step, and two locks on the drive are released
 * when the request ends.
 */
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Requests;
using LtfsMgmtRes.Properties;

namespace LtfsMgmtLib.Server.Processors
{
    /// <summary>
    /// Rolls the medium a prepared rollback unmounted back to a generation, mounts it again and
    /// releases the lock the prepare kept.
    /// </summary>
    internal class CPerformRollbackProcessor : CSeMgmtProcessor
    {
        public new CPerformRollbackRequest Request
        {
            get { return (CPerformRollbackRequest)base.Request; }
        }

        /// <summary>
        /// Read by CMgmtProcessor.PreProcess, which throws CInvalidMediumStatusException naming
        /// OperationName when the drive's state matches neither entry.
        /// </summary>
        public override EDriveState[] ValidDriveStates
        { get { return new EDriveState[]{ EDriveState.LTFS_MEDIA
                                        , EDriveState.LTFS_INCONSISTENT }; } }

        public override string OperationName { get { return StringResources.operationRollback; } }

        public static CMgmtProcessor Create()
        {
            return new CPerformRollbackProcessor();
        }

        protected override void ReleaseLock()
        {
            CLtfsDevice roDevice = MgmtState.DeviceMap.GetDeviceByDriveLetter(Request.DriveLetter);

            // Both releases use the drive found again from the request's letter and the same
            // requester ID.
            MgmtState.DeviceLockMap.ReleaseLock(roDevice.DottedScsiNotation, Request.RequesterID);
            MgmtState.DeviceLockMap.ReleaseLock(roDevice.DottedScsiNotation, Request.RequesterID); // the prepare's lock too
        }

        protected override void MainProcess()
        {
            PostProgress(CMgmtRequest.EProgress.ROLLBACK_ROLLINGBACK);
            // If the rollback throws, the mount is not attempted.
            m_roLtfsSeDevice.Rollback(Request.Generation, Request.EraseRecentGenerations);
            PostProgress(CMgmtRequest.EProgress.ROLLBACK_ROLLEDBACK);

            PostProgress(CMgmtRequest.EProgress.MEDIUM_MOUNTING);
            m_roLtfsSeDevice.MountMedium();
            PostProgress(CMgmtRequest.EProgress.MEDIUM_MOUNTED);
        }
    }
}
