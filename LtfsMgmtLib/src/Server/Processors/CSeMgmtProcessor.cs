using System;

using LtfsMgmtLib.Base;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtLib.Requests;
using LtfsMgmtRes.Properties;

namespace LtfsMgmtLib.Server.Processors {
    /// <summary>
    /// Management request processor for SE drive emulation.
    /// 
    /// Created: 2014/02/20
    /// </summary>
    internal abstract class CSeMgmtProcessor
                          : CMgmtProcessor
    {
        /// <summary>
        /// Accessing device.
        /// </summary>
        internal CLtfsSeDevice m_roLtfsSeDevice;

        /// <summary>
        /// Pre process.
        /// </summary>
        /// <remarks>
        /// Throw exception if there was error.
        /// </remarks>
        protected override void PreProcess()
        {
            Logger.Trace_EnterFunction();

            base.PreProcess();

            this.m_roLtfsSeDevice = (CLtfsSeDevice)this.m_roLtfsDevice;

            Logger.Trace_ExitFunction();
        }
    }

    /// <summary>
    /// Management request processor for prepare rollback.
    /// 
    /// Created: 2014/02/20
    /// </summary>
    internal class CPrepareRollbackProcessor
                   : CSeMgmtProcessor
    {
        /// <summary>
        /// Prepare rollback request.
        /// </summary>
        public new CPrepareRollbackRequest Request { get { return (CPrepareRollbackRequest)base.Request; } }

        /// <summary>
        /// Valid drive state check.
        /// </summary>
        public override EDriveState[] ValidDriveStates
        { get { return new EDriveState[]{ EDriveState.LTFS_MEDIA
                                        , EDriveState.LTFS_INCONSISTENT }; } }

        /// <summary>
        /// Operation name to be resolve from resources.
        /// </summary>
        public override string OperationName { get { return StringResources.operationRollback; } }

        /// <summary>
        /// Creator.
        /// </summary>
        /// <returns>created instance</returns>
        public static CMgmtProcessor Create()
        {
            return new CPrepareRollbackProcessor();
        }

        /// <summary>
        /// Override for prepare rollback.
        /// Don't release lock after success of prepare rollback
        /// to keep exclusively accessing drive until rollback.
        /// </summary>
        protected override void ReleaseLock()
        {
            // Do not release lock
        }

        /// <summary>
        /// Prepare rollback process.
        /// </summary>
        /// <remarks>
        /// Throw exception if there was error.
        /// </remarks>
        protected override void MainProcess()
        {
            PostProgress( CMgmtRequest.EProgress.MEDIUM_UNMOUNTING );
            this.m_roLtfsSeDevice.UnmountMediumForRollback();
            PostProgress( CMgmtRequest.EProgress.MEDIUM_UNMOUNTED );

            Exception haveList = null;
            Exception haveMounted = null;
            try {
                PostProgress( CMgmtRequest.EProgress.ROLLBACK_RETRIEVING );
                Request.RollbackPointList = this.m_roLtfsSeDevice.GetRollbackPoints();
                PostProgress( CMgmtRequest.EProgress.ROLLBACK_RETRIEVED );
            } catch ( Exception exc ) {
                HandleException( exc );

                haveList = exc;

                try {
                    PostProgress( CMgmtRequest.EProgress.MEDIUM_MOUNTING );
                    this.m_roLtfsSeDevice.MountMedium();
                    PostProgress( CMgmtRequest.EProgress.MEDIUM_MOUNTED );
                } catch ( Exception ex ) {
                    HandleException( ex );

                    haveMounted = ex;
                }
            }
            if ( !Object.ReferenceEquals( haveList, null ) ) {
                throw haveList;
            }
            if ( !Object.ReferenceEquals( haveMounted, null ) ) {
                throw haveMounted;
            }
        }
    }

    /// <summary>
    /// Management request processor for unformat.
    /// 
    /// Created: 2014/02/20
    /// </summary>
    internal class CUnformatProcessor
                   : CSeMgmtProcessor
    {
        /// <summary>
        /// Unformat request.
        /// </summary>
        public new CUnformatRequest Request { get { return (CUnformatRequest)base.Request; } }

        /// <summary>
        /// Valid drive state check.
        /// </summary>
        public override EDriveState[] ValidDriveStates
        { get { return new EDriveState[]{ EDriveState.LTFS_MEDIA
                                        , EDriveState.LTFS_INCONSISTENT
                                        , EDriveState.LTFS_UNFORMATTED }; } }

        /// <summary>
        /// Operation name to be resolve from resources.
        /// </summary>
        public override string OperationName { get { return StringResources.operationUnformat; } }

        /// <summary>
        /// Creator.
        /// </summary>
        /// <returns>created instance</returns>
        public static CMgmtProcessor Create()
        {
            return new CUnformatProcessor();
        }

        /// <summary>
        /// Unformat process.
        /// </summary>
        /// <remarks>
        /// Throw exception if there was error.
        /// </remarks>
        protected override void MainProcess()
        {
            Exception haveFormat = null;
            Exception haveEject = null;

            PostProgress( CMgmtRequest.EProgress.MEDIUM_UNMOUNTING );
            this.m_roLtfsSeDevice.UnmountMediumForFormat();
            PostProgress( CMgmtRequest.EProgress.MEDIUM_UNMOUNTED );

            try {
                this.Request.FormatArg = this.m_roLtfsSeDevice.GetUnformatArg( this.Request.UnformatOptions );

                PostProgress( CMgmtRequest.EProgress.FORMAT_FORMATTING );
                this.Request.ResultList = this.m_roLtfsSeDevice.Unformat( this.Request.UnformatOptions );
                PostProgress( CMgmtRequest.EProgress.FORMAT_FORMATTED );
            } catch ( Exception exc ) {
                HandleException( exc );

                haveFormat = exc;
            }

            try {
                if ( this.Request.UnformatOptions.EjectAfterFormat ) {
                    PostProgress( CMgmtRequest.EProgress.MEDIUM_EJECTING );
                    this.m_roLtfsSeDevice.EjectMedium();
                    PostProgress( CMgmtRequest.EProgress.MEDIUM_EJECTED );
                } else {
                    PostProgress( CMgmtRequest.EProgress.MEDIUM_MOUNTING );
                    this.m_roLtfsSeDevice.MountMedium();
                    PostProgress( CMgmtRequest.EProgress.MEDIUM_MOUNTED );
                }
            } catch ( Exception exc ) {
                HandleException( exc );
                
                haveEject = exc;
            }

            if ( !Object.ReferenceEquals( haveFormat, null ) ) {
                throw haveFormat;
            }
            if ( !Object.ReferenceEquals( haveEject, null ) ) {
                if ( this.Request.UnformatOptions.EjectAfterFormat
                  || (!haveEject.GetType().Equals( typeof( CLtfsDriveInterfaceException ) )) ) {
                      throw haveEject;
                } else {
                    PostProgress( CMgmtRequest.EProgress.MEDIUM_MOUNTED );
                }
            }
        }
    }
}
