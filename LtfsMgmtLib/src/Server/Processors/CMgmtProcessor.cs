using System;

using LtfsMgmtLib.Base;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtLib.Requester;
using LtfsMgmtLib.Requests;
using LtfsMgmtRes.Properties;

namespace LtfsMgmtLib.Server.Processors {
    /// <summary>
    /// Management request processor.
    /// 
    /// Created: 2014/02/20
    /// </summary>
    internal abstract class CMgmtProcessor
                          : CBase
    {
        /// <summary>
        /// Processor State.
        /// </summary>
        internal CMgmtProcessorState m_roProcessorState;
        /// <summary>
        /// Drive Letter.
        /// </summary>
        internal string m_strDriveLetter;
        /// <summary>
        /// Accessing device.
        /// </summary>
        internal CLtfsDevice m_roLtfsDevice;

        /// <summary>
        /// Management State.
        /// </summary>
        public CMgmtState MgmtState { get { return this.m_roProcessorState.MgmtState; } }
        /// <summary>
        /// Management Request.
        /// </summary>
        public CMgmtRequest Request { get { return this.m_roProcessorState.Request; } }
        /// <summary>
        /// Management Result.
        /// </summary>
        public CMgmtRequest Result { get { return this.m_roProcessorState.Request; } }

        /// <summary>
        /// Valid drive states for the operation.
        /// Set null if no validation is necessary.
        /// (override if necessary)
        /// </summary>
        public virtual EDriveState[] ValidDriveStates { get { return null; } }

        /// <summary>
        /// Operation name to be resolve from resource.
        /// (override necessary)
        /// </summary>
        public virtual string OperationName { get { return ""; } }
        
        /// <summary>
        /// Post progress.
        /// </summary>
        /// <param name="eProgress">progress</param>
        /// <param name="roData">data</param>
        /// <remarks>
        /// <para>
        /// Management request requester can watch progress by
        /// setting ProgressChanged callback function.
        /// </para>
        /// <para>
        /// No data is available currently for the callback function.
        /// </para>
        /// </remarks>
        protected virtual void PostProgress( CMgmtRequest.EProgress eProgress
                                           , object roData = null )
        {
            Logger.Trace_EnterFunction();
            try {
                lock( m_roLockPostProgress ) // executed sequentially
                {
                    this.m_roProcessorState.Request.Progress = eProgress;

                    switch ( eProgress )
                    {
                    case CMgmtRequest.EProgress.STATUS_MESSAGE:
                        this.m_roProcessorState.Request.StatusMessage
                            = Object.ReferenceEquals( roData, null )? null: (roData as string[]);
                        break;
                    }
                    if ( !Object.Equals( this.m_roProcessorState.Request.RequesterCallBack, null ) )
                    {
                        this.m_roProcessorState.Request.RequesterCallBack.PostProgress(
                            this.m_roProcessorState.Request );
                    }
                }
            } catch ( Exception exc ) {
                this.HandleException( exc );
            }
            Logger.Trace_ExitFunction();
        }

        /// <summary>
        /// Post result.
        /// </summary>
        /// <remarks>
        /// Management request requester can watch result by
        /// setting ResultCallBack callback function.
        /// </remarks>
        protected virtual void PostResult()
        {
            Logger.Trace_EnterFunction();
            try {
                if ( this.m_roProcessorState.Request.LogLevel <= Logger.LogLevel ) {
                    Logger.LogMessage( LtfsMgmtRes.Properties.MessageResources.LTFS60213I
                                     , this.m_roProcessorState.Request.ToString() );
                }

                this.m_roProcessorState.Request.Progress
                    = Requests.CMgmtRequest.EProgress.DONE;
                if ( !Object.Equals( this.m_roProcessorState.Request.RequesterCallBack, null ) ) {
                    this.m_roProcessorState.Request.RequesterCallBack.PostResult(
                        this.m_roProcessorState.Request );
                }

            } catch ( Exception exc ) {
                this.HandleException( exc );
            }
            Logger.Trace_ExitFunction();
        }

        /// <summary>
        /// Try lock for exclusive request access control.
        /// </summary>
        /// <param name="roLockOwner">Lock Owner</param>
        /// <returns>true if requested operation is available</returns>
        protected virtual bool TryLock( out CRequesterID roLockOwner )
        {
            Logger.Trace_EnterFunction();
            CLtfsDevice oLtfsDevice
                = this.MgmtState.DeviceMap.GetDeviceByDriveLetter( this.Request.DriveLetter );
            if ( Object.ReferenceEquals( oLtfsDevice, null ) ) {
                Logger.LogMessage( MessageResources.LTFS60202E
                                 , this.Request.ToString() );

                throw CConfigurationException.Create( string.Format( 
                        MessageResources.LTFS60232E
                      , this.Request.DriveLetter )
                    , 1 );
            }
            bool locked = this.MgmtState.DeviceLockMap.TryLock( oLtfsDevice.DottedScsiNotation
                                                              , this.Request.RequesterID
                                                              , out roLockOwner );
            Logger.Trace_ExitFunction( "locked={0},owner={1}", locked, roLockOwner.ToString() );
            return locked;
        }

        /// <summary>
        /// Release lock for exclusive request access control.
        /// </summary>
        protected virtual void ReleaseLock()
        {
            Logger.Trace_EnterFunction();
            CLtfsDevice oLtfsDevice
                = this.MgmtState.DeviceMap.GetDeviceByDriveLetter( this.Request.DriveLetter );
            this.MgmtState.DeviceLockMap.ReleaseLock( oLtfsDevice.DottedScsiNotation
                                                    , this.Request.RequesterID
                                                    , false );
            Logger.Trace_ExitFunction();
        }

        /// <summary>
        /// Pre process.
        /// </summary>
        /// <remarks>
        /// Throw exception if there was error.
        /// </remarks>
        protected virtual void PreProcess()
        {
            Logger.Trace_EnterFunction();

            this.m_strDriveLetter = this.Request.DriveLetter;
            this.m_roLtfsDevice = this.MgmtState.DeviceMap.GetDeviceByDriveLetter( m_strDriveLetter );
            if ( Object.ReferenceEquals( this.m_roLtfsDevice, null ) ) {
                Logger.LogMessage( MessageResources.LTFS60202E
                                 , this.Request.ToString() );
                throw CConfigurationException.Create( string.Format(
                          MessageResources.LTFS60232E
                        , this.m_strDriveLetter )
                    , 1 );
            }

            if ( (!Object.ReferenceEquals( this.ValidDriveStates, null ))
              && (Array.IndexOf( this.ValidDriveStates, this.m_roLtfsDevice.DriveState ) < 0) ) {
                Logger.LogMessage( MessageResources.LTFS60202E
                                 , this.Request.ToString() );
                throw CInvalidMediumStatusException.Create( this.m_roLtfsDevice,  this.OperationName
                                                          , 1 );
            }

            Logger.Trace_ExitFunction();
        }

        /// <summary>
        /// Post process.
        /// </summary>
        protected virtual void PostProcess()
        {
            // do nothing
        }

        /// <summary>
        /// Management request main process.
        /// (override necessary)
        /// </summary>
        protected abstract void MainProcess();

        /// <summary>
        /// Request main process.
        /// </summary>
        /// <param name="roState">owner provided state</param>
        /// <remarks>
        /// <para>
        /// Request arrives as a state.
        /// Call left request in error state if failed.
        /// </para>
        /// <para>
        /// Not handling exception internally as we can't result
        /// non-fault instance.
        /// </para>
        /// </remarks>
        public virtual void ProcessRequest( Object roState )
        {
            Logger.Trace_EnterFunction();
            this.m_roProcessorState = (CMgmtProcessorState)roState;
            bool islocked = false;
            try {
                CRequesterID roLockOwner;
                /* lock management state while this process
                 */
                lock ( (this.m_roProcessorState.MgmtState) ) {
                    if ( this.Request.RefreshDeviceMap ) {
                        this.MgmtState.RefreshLtfsDeviceMap( true, true );
                    } else if ( this.Request.RefreshMediaState ) {
                        this.MgmtState.RefreshMediaState( true );
                    }
                    islocked = this.TryLock( out roLockOwner );
                    Logger.Trace_Debug( "islocked={0}", islocked );
                }
                if ( islocked ) {
                    this.PreProcess();
                    this.MainProcess();
                    this.PostProcess();
                } else {
                    string fault_msg = string.Format(MessageResources.LTFS60086E
                                                  , roLockOwner.UserName
                                                  , roLockOwner.ProcessID);
                    CMgmtException fault = CMgmtException.Create(fault_msg
                                                               , 1);
                    throw fault;
                }

            } catch ( Exception exc ) {
                
                this.HandleException( exc );
                this.m_roProcessorState.Request.LastFault = new CMgmtFault( exc );
            } finally {
                PostResult();
                if ( islocked ) {
                    lock ( (this.m_roProcessorState.MgmtState) ) {
                        try {
                            ReleaseLock();
                        } catch ( Exception exc ) {
                            this.HandleException( exc );
                        }
                    }
                }
            }
            Logger.Trace_ExitFunction();
        }

        /// <summary>
        /// For exclusive execution of ProgressPost.
        /// </summary>
        private object m_roLockPostProgress = new object();
    }
}
