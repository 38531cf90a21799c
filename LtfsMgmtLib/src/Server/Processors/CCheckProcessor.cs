/*
 * Runs the check of a medium for a single request. It unmounts the medium, runs the check through
 * the device object, stores the argument, status, timestamp and result list on the request, and
 * then mounts the medium again. Progress is posted before and after each step.
 */
using System;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Requests;

namespace LtfsMgmtLib.Server.Processors
{
    internal class CCheckProcessor : CSeMgmtProcessor
    {
        public CCheckRequest Request
        {
            get
            {
                // The cast throws InvalidCastException if the base holds a request of another
                // type.
                return (CCheckRequest)base.Request;
            }
        }

        public override EDriveState[] ValidDriveStates
        {
            get
            {
                // A new array is built on each read, so a caller that changes one cannot change
                // the states that later reads see.
                return new EDriveState[]{
                    EDriveState.LTFS_MEDIA,
                    EDriveState.LTFS_INCONSISTENT
                };
            }
        }

        public override string OperationName
        {
            get
            {
                return LtfsMgmtRes.Properties.StringResources.operationCheck;
            }
        }

        public static CMgmtProcessor Create()
        {
            return new CCheckProcessor();
        }

        protected override void MainProcess()
        {
            Exception roMountException = null;
            Exception roCheckException = null;

            //-----------------------------------
            // Need to unmount here because ltfsresult.txt must be 
            // CLOSED when ltfsck to avoid the resulting file lack
            //-----------------------------------
            PostProgress(CMgmtRequest.EProgress.MEDIUM_UNMOUNTING);
            // The unmount is outside the try blocks, so if it throws, no check or remount is
            // attempted and the exception leaves at once.
            m_roLtfsSeDevice.UnmountMediumForCheck();
            PostProgress(CMgmtRequest.EProgress.MEDIUM_UNMOUNTED);

            try
            {
                // get ltfsck argument
                Request.CheckArg = m_roLtfsSeDevice.GetCheckArg();
                
                PostProgress(CMgmtRequest.EProgress.CHECK_CHECKING);
                
                string strTimeStamp;
                ECheckStatus status;
                // The status and timestamp come back as out values and are copied onto the request
                // only if Check returns normally.
                Request.ResultList = m_roLtfsSeDevice.Check(
                    out status,
                    out strTimeStamp
                );
                Request.CheckStatus = status;
                Request.CheckTimeStamp = strTimeStamp;
                PostProgress(CMgmtRequest.EProgress.CHECK_CHECKED);
            }
            catch (Exception roExcCheck)
            {
                HandleException(roExcCheck);
                roCheckException = roExcCheck;
            }

            //------------------------------------------------
            // make sure to remount
            //------------------------------------------------
            try
            {
                // Remounting runs even when the check failed, because the check's exception was
                // caught and held.
                PostProgress(CMgmtRequest.EProgress.MEDIUM_MOUNTING);
                m_roLtfsSeDevice.MountMedium();
                PostProgress(CMgmtRequest.EProgress.MEDIUM_MOUNTED);
            }
            catch (Exception roExcMount)
            {
                HandleException(roExcMount);
                roMountException = roExcMount;
            }

            // If both steps failed, the check's exception is thrown and the mount's is only
            // logged. If only mounting failed, its exception is thrown after the check results are
            // already on the request.
            if (!object.ReferenceEquals(roCheckException, null)) { throw roCheckException; }
            if (!object.ReferenceEquals(roMountException, null)) { throw roMountException; }
        }

        //--------------------------------------------------------------
        // Constructor
        //--------------------------------------------------------------
        public CCheckProcessor()
        {
        }
    }
}
