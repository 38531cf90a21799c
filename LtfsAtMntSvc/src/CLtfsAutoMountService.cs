/*
 * Polls the local management service on a one-shot timer and requests a mount for each drive whose
 * medium needs one. OnStart reads the registry settings, may sleep for the startup delay, then
 * arms the timer. Each tick takes the object's monitor, keeps the current device map as the
 * previous one and fetches a fresh map through RefreshCurrentDeviceMap. It compares each drive's
 * media state with GetPreviousMediaState, queues MountMedium on the thread pool where a mount is
 * needed, and re-arms the timer. OnStop and OnShutdown set the stop flag and wait on the same
 * monitor, so a running tick finishes before the timer is disposed.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Requester;
using LtfsMgmtLib.Requests;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtRes.Properties;
using LtfsMgmtLib.Properties;

namespace LtfsAtMntSvc
{
//■■━━┻━━━┻━━━┻━━━━━━━┻━━━┻━━━━━━━┻━━━━━━━━━━━━╋
    public class CLtfsAutoMountService : ServiceBase, IBase, ILogging
    {
// private members
        private IContainer components;                  // required by Designer
        /// <summary>
        /// Tick counter, incremented only inside the tick under the monitor; it decides which ticks
        /// ask for a full device rescan instead of a media-state-only refresh.
        /// </summary>
        private int m_nElapsedCount;
        /// <summary>
        /// Written by OnStop, OnShutdown and OnStart, and read by the tick handler. The handler
        /// checks it before refreshing, between drives and before re-arming the timer.
        /// </summary>
        private bool m_isStopped;
        /// <summary>
        /// AutoReset is false, so the timer fires once and the tick handler restarts it. Ticks
        /// never overlap, and each interval runs from the end of one tick to the next.
        /// </summary>
        private System.Timers.Timer m_roTimer;

        /// <summary>
        /// Map from the tick before, used only by GetPreviousMediaState. It is null on the first
        /// tick because the current map is still null when it is copied.
        /// </summary>
        private IDictionary<string, CLtfsDeviceInfo> m_roPrevDeviceMap;
        /// <summary>
        /// Replaced only after a successful refresh. If a refresh fails it keeps its old contents,
        /// and the next tick compares against that older map.
        /// </summary>
        private IDictionary<string, CLtfsDeviceInfo> m_roCurrDeviceMap;

        private ILogger            m_roLogger               = new CLtfsAutoMountServiceLogger();

        /// <summary>
        /// Defaults handed to CMisc.GetRegistryValues with the service's Parameters key: startup
        /// delay 2 s, poll interval 2 s, refresh timeout 30 s, mount timeout 10 min, and a full
        /// rescan every 5th tick. The code casts the four times to TimeSpan and the count to int.
        /// </summary>
        private Dictionary<string, object> m_roDefValMap = new Dictionary<string, object>()
        {
            { InternalResources.REGVAL_DelayOnServiceStart, new TimeSpan(0, 0, 2)} ,
            { InternalResources.REGVAL_MediaInsertionCheckInterval, new TimeSpan(0, 0, 2)} ,
            { InternalResources.REGVAL_RefreshRequestTimeout, new TimeSpan(0, 0, 30)} ,
            { InternalResources.REGVAL_MountRequestTimeout, new TimeSpan(0, 10, 0)} ,
            { InternalResources.REGVAL_CheckDeviceAtMediaInsertionCheckCountOf, 5 } 
        };

// public constractors
        public CLtfsAutoMountService()
        {
            InitializeComponent();
        }

// protected methods
        protected override void Dispose(bool disposing)
        {
            if( disposing && components != null ) components.Dispose();
            base.Dispose(disposing);
        }

// public properies

        public ILogger Logger
        {
            get { return m_roLogger; }
            set { m_roLogger = value; }
        }

// public methods

        public virtual void HandleException(Exception roExc, int nSkipStackFrame = 0)
        {
            // Passes one more skipped frame so this forwarding method's own frame is also left
            // out.
            CBase.HandleException(Logger, roExc, nSkipStackFrame + 1);
        }

// protected methods

        protected bool RefreshCurrentDeviceMap(bool flgRefreshMediaStateOnly)
        {
            // Returns true only when the device list arrived and m_roCurrDeviceMap was rebuilt
            // from it. Any failure, a timeout included, is logged through HandleException and
            // returns false, leaving the map unchanged. Passing true refreshes media state only;
            // passing false also asks the service to rebuild its device map.
            Logger.Trace_EnterFunction("flg={0}", flgRefreshMediaStateOnly);

            bool retVal = false;

            CMgmtRequester roRequester = new CMgmtRequester();
            try
            {
// Notes: Request to management service
                roRequester.Open();
                {
                    CGetDeviceListRequest roReq = new CGetDeviceListRequest();
                    roReq.RefreshDeviceMap = (flgRefreshMediaStateOnly == false);
                    roReq.RefreshMediaState = true;
                    roReq.LogLevel = EMessageLevel.DEBUG;

                    // The request is posted without blocking; completion is tracked through the
                    // returned result's wait handle and RequestState.
                    CMgmtAsyncResult roAsyncResult = (CMgmtAsyncResult)roRequester.PostRequest(roReq, null, null, false);

                    // Each pass waits up to the refresh timeout, rethrows any error the service
                    // reported, and repeats while Progress is not yet DONE. The
                    // timeout therefore limits each wait, not the whole request.
                    do
                    {
                        // The timeout is read from the registry again on every pass rather than
                        // once per request.
                        var roRegVals = CMisc.GetRegistryValues(m_roDefValMap, InternalResources.REGKEY_LtfsAtMntSvc_Parameters);

                        TimeSpan tsSpan = ( TimeSpan )roRegVals[InternalResources.REGVAL_RefreshRequestTimeout];

                        if( false == roAsyncResult.AsyncWaitHandle.WaitOne(tsSpan) )
                        {
// Notes: Timeout
                            throw new CMgmtException(MessageResources.LTFS60227E);
                        }

// Notes: Throw the given exception
                        roAsyncResult.RequestState.RequestResult.ThrowIfError();
                    }
                    while (CMgmtRequest.EProgress.DONE != roAsyncResult.RequestState.RequestResult.Progress);

// Notes: Recv response to management service
                    roReq = (CGetDeviceListRequest)roAsyncResult.RequestState.RequestResult;

                    // Reached only after completion. The finished result carries the DeviceList,
                    // which becomes the new map keyed by CreateScsiMapFromDeviceList.
                    m_roCurrDeviceMap = CLtfsDeviceInfo.CreateScsiMapFromDeviceList(roReq.DeviceList);
                    retVal = true;
                }
            }
            catch( Exception exc )
            {
                HandleException(exc);
            }
            finally
            {
                // Close runs on every path, including when Open or the wait loop threw.
                roRequester.Close();
            }

            Logger.Trace_ExitFunction("success={0}", retVal);

            return retVal;
        }

        protected void MountMedium(Object roDriveLetter)
        {
            // Runs on a thread-pool thread queued by the tick; the argument is cast to string, so
            // it must be one. It posts a load request for that drive letter and waits in the same
            // loop as the refresh, with the mount timeout (default 10 min) applying to each wait.
            // Failures are only logged. It does not take the object's monitor, so OnStop and
            // OnShutdown do not wait for a mount in progress.
            Logger.Trace_EnterFunction("drv={0}", roDriveLetter.ToString());

            String strDrvLetter = (String)roDriveLetter;

            CMgmtRequester roRequester = new CMgmtRequester();
            try
            {
                Logger.LogMessage(MessageResources.LTFS60005I, string.Format("Loading medium {0}", strDrvLetter));

// Notes: Request to management service
                roRequester.Open();
                {
                    CLoadRequest roReq = new CLoadRequest();
                    roReq.DriveLetter = strDrvLetter;

                    CMgmtAsyncResult roAsyncResult = (CMgmtAsyncResult)roRequester.PostRequest(roReq, null, null, false);

                    do
                    {
                        var roRegVals = CMisc.GetRegistryValues(m_roDefValMap, InternalResources.REGKEY_LtfsAtMntSvc_Parameters);

                        TimeSpan tsSpan = ( TimeSpan )roRegVals[InternalResources.REGVAL_MountRequestTimeout];

                        if( false == roAsyncResult.AsyncWaitHandle.WaitOne(tsSpan) )
                        {
// Notes: Timeout
                            throw new CMgmtException(MessageResources.LTFS60227E);
                        }

// Notes: Throw the given exception
                        roAsyncResult.RequestState.RequestResult.ThrowIfError();
                    }
                    while (CMgmtRequest.EProgress.DONE != roAsyncResult.RequestState.RequestResult.Progress);

                    Logger.LogMessage(MessageResources.LTFS60005I, string.Format("Loaded medium {0}", strDrvLetter));
                }
                
            }
            catch( Exception exc )
            {
                HandleException(exc);
            }
            finally
            {
                roRequester.Close();
            }

            Logger.Trace_ExitFunction();
        }

        protected override void OnStart(string[] args)
        {
            // The delay and interval are read once here. The sleep runs on the thread calling
            // OnStart, and a delay of zero or less skips it. The first tick fires one interval
            // after Start; with defaults that is 2 s sleep plus 2 s interval, about 4 s after
            // OnStart begins.
            Logger.Trace_EnterFunction();

            Logger.LogMessage(MessageResources.LTFS60204I, Process.GetCurrentProcess().ProcessName);   // Service function started.

            var roRegVals = CMisc.GetRegistryValues(m_roDefValMap, InternalResources.REGKEY_LtfsAtMntSvc_Parameters);

            TimeSpan tsSpanDelay  = ( TimeSpan )roRegVals[InternalResources.REGVAL_DelayOnServiceStart];
            TimeSpan tsSpanPeriod = ( TimeSpan )roRegVals[InternalResources.REGVAL_MediaInsertionCheckInterval];

            if (tsSpanDelay.TotalSeconds > 0.0)
            {
                Logger.LogMessage(MessageResources.LTFS60222I, Process.GetCurrentProcess().ProcessName, tsSpanDelay.ToString() );
                Thread.Sleep(tsSpanDelay);            // let's wait to be sure the dll is ready
            }
            
            // 予想しないケースのハンドリング、防御的に
            m_isStopped = false;

            try
            {
                // Start timer
// 予想しないケースのハンドリング、防御的に
                if( false == Object.ReferenceEquals( m_roTimer, null ) ) {
                  m_roTimer.Dispose();
                  m_roTimer = null;
                }

                m_roTimer = new System.Timers.Timer();
                m_roTimer.Enabled = false;

                m_roTimer.Elapsed +=new System.Timers.ElapsedEventHandler(On_Timer_Elapsed);

                m_roTimer.Interval = tsSpanPeriod.TotalMilliseconds;
                // The tick handler restarts the timer itself, so a slow tick delays the next one
                // rather than overlapping it.
                m_roTimer.AutoReset = false;
                m_roTimer.Start();

                Logger.LogMessage(MessageResources.LTFS60220I, Process.GetCurrentProcess().ProcessName);
            }
            catch (Exception exc)
            {
                // A failure here is only logged and OnStart still returns normally, so no tick is
                // scheduled.
                HandleException(exc);
            }

            Logger.Trace_ExitFunction();
        }

        protected override void OnStop()
        {
            Logger.Trace_EnterFunction();

            Logger.LogMessage(MessageResources.LTFS60205I, Process.GetCurrentProcess().ProcessName);   // Service function ended normally.

            // Set before waiting, so a running tick leaves its drive loop early, and a tick that
            // gets the monitor later skips its work and does not re-arm the timer.
            m_isStopped = true;

            bool flgLockTaken = false;
            // Taking and releasing the monitor waits up to 30 s for a running tick to finish. On
            // timeout the TimeoutException is only logged, and the timer is disposed anyway.
            try
            {
                // Notes: Wait the timer processing to join the timer thread
                if (false == (flgLockTaken = Monitor.TryEnter(this, 30000)))
                {
                    throw new System.TimeoutException();
                }
            }
            catch (Exception exc)
            {
                HandleException(exc);
            }
            finally
            {
                if (flgLockTaken)
                {
                    Monitor.Exit(this);
                }

                // 予想しないケースのハンドリング、防御的に
                if( false == Object.ReferenceEquals( m_roTimer, null ) ) {
                  // The field is cleared after disposal, matching the null check OnStart makes
                  // before creating a new timer.
                  m_roTimer.Dispose();
                  m_roTimer = null;
                }

            }

            Logger.LogMessage(MessageResources.LTFS60221I, Process.GetCurrentProcess().ProcessName);
            Logger.Trace_ExitFunction();
        }

        protected override void OnShutdown()
        {
            // Same stop sequence as OnStop, with its own start and end messages, run when the
            // system shuts down.
            Logger.Trace_EnterFunction();

            Logger.LogMessage(MessageResources.LTFS60235I, Process.GetCurrentProcess().ProcessName);   // Service shutdown started.

            m_isStopped = true;

            bool flgLockTaken = false;
            try
            {
                // Notes: Wait the timer processing to join the timer thread
                if (false == (flgLockTaken = Monitor.TryEnter(this, 30000)))
                {
                    throw new System.TimeoutException();
                }
            }
            catch (Exception exc)
            {
                HandleException(exc);
            }
            finally
            {
                if (flgLockTaken)
                {
                    Monitor.Exit(this);
                }

                // 予想しないケースのハンドリング、防御的に
                if( false == Object.ReferenceEquals( m_roTimer, null ) ) {
                  m_roTimer.Dispose();
                  m_roTimer = null;
                }
            }

            Logger.LogMessage(MessageResources.LTFS60236I, Process.GetCurrentProcess().ProcessName);   // Service shutdown ended normally.
            Logger.Trace_ExitFunction();
        }

        private EMediaState GetPreviousMediaState(string strKey)
        {
            // Picks the state the tick compares the current media state with. A drive missing from
            // the previous map counts as NO_MEDIA; so does one that had no letter, whose
            // letter changed, or whose AssignCount grew. Otherwise the previous map's MediaState
            // is returned. Example: previous AssignCount 3 on E, current AssignCount 4 on E gives
            // NO_MEDIA even if the previous state was mounted.
            Logger.Trace_EnterFunction("key={0}", strKey);

            CLtfsDeviceInfo roPrvDevInf = null;
            if ((null != m_roPrevDeviceMap) && (false == m_roPrevDeviceMap.TryGetValue(strKey, out roPrvDevInf)))
            {
                roPrvDevInf = null;
            }

            CLtfsDeviceInfo roCurDevInf = null;
            if ((null != m_roCurrDeviceMap) && (false == m_roCurrDeviceMap.TryGetValue(strKey, out roCurDevInf)))
            {
                roCurDevInf = null;
            }

            // For a drive absent from the current map, an empty letter skips the letter check
            // below and a count of 0 never exceeds the previous count.
            int    nCurAssignCount = 0;
            String strCurDriveLetter= "";
            if( null != roCurDevInf )
            {
                nCurAssignCount = roCurDevInf.AssignCount;
                strCurDriveLetter = roCurDevInf.DriveLetter;
            }
            Logger.Trace_Debug("CurAssignCount={0},CurDriveLetter={1}", nCurAssignCount, strCurDriveLetter);

            EMediaState retVal;
            if (null == roPrvDevInf)
            {
// Notes: Set the state of drive later than serive start as the initial
                retVal = EMediaState.NO_MEDIA;
            }
            else
            {
                Logger.Trace_Debug("PrvAssignCount={0},PrvDriveLetter={1}", roPrvDevInf.AssignCount, roPrvDevInf.DriveLetter);

                if (false == roPrvDevInf.IsDriveLetterAssigned)
                {
                    retVal = EMediaState.NO_MEDIA;
                }
                else if (0 < strCurDriveLetter.Length && false == roPrvDevInf.DriveLetter.Equals(strCurDriveLetter))
                {
// Notes: Check drive letter, is the same as prv
                    retVal = EMediaState.NO_MEDIA;
                }
                else if (roPrvDevInf.AssignCount < nCurAssignCount)
                {
// Notes: Check assigned count, is the same as prv
                    retVal = EMediaState.NO_MEDIA;
                }
                else
                {
                    // The letter is unchanged or not known now, and the count has not grown, so
                    // the recorded state stands.
                    retVal = roPrvDevInf.MediaState;
                }
            }

            Logger.Trace_ExitFunction("state={0}", retVal);

            return retVal;
        }

        // periodic side
        private void On_Timer_Elapsed(Object roSender, System.Timers.ElapsedEventArgs roArgs)
        {
            // The settings are read at each tick, so a changed interval or count applies from this
            // tick on.
            Logger.Trace_EnterFunction();

            bool flgLockTaken = false;
            Dictionary<string, object> roRegVals = CMisc.GetRegistryValues(m_roDefValMap, InternalResources.REGKEY_LtfsAtMntSvc_Parameters);

            TimeSpan tsSpanPeriod = ( TimeSpan )roRegVals[InternalResources.REGVAL_MediaInsertionCheckInterval];
            int nCheckDeviceAtMediaInsertionCheckCountOf = ( int )roRegVals[InternalResources.REGVAL_CheckDeviceAtMediaInsertionCheckCountOf];

            try
            {
                // Waits up to 15 s for the monitor that OnStop and OnShutdown also take. On
                // timeout the tick skips its work, but the finally block still re-arms the timer.
                if (false == (flgLockTaken = Monitor.TryEnter(this, 15000)))
                {
                    throw new System.TimeoutException();
                }

                if (false == m_isStopped)
                {
                    // The map from the last successful refresh becomes the comparison base before
                    // the new one is fetched.
                    m_roPrevDeviceMap = m_roCurrDeviceMap;

                    // The counter is read before it is incremented, so with N = 5 ticks 0, 5, 10
                    // do a full rescan and the others refresh media state only. A setting of 0
                    // makes the modulo throw, which the catch below logs.
                    bool IsFrsDrvLtPolling = (0 == ((m_nElapsedCount++) % nCheckDeviceAtMediaInsertionCheckCountOf));
                    bool isSucceeded = RefreshCurrentDeviceMap(IsFrsDrvLtPolling == false);
                    // If the refresh fails, nothing is compared or mounted this tick.
                    if (isSucceeded && false == (null == m_roCurrDeviceMap))
                    {
                        foreach (var strKey in m_roCurrDeviceMap.Keys)
                        {
                            if (m_isStopped)
                            {
// Notes: Break the loop, out of service's control
                                break;
                            }

                            CLtfsDeviceInfo roCurDevInf = m_roCurrDeviceMap[strKey];

                            Logger.Trace_Debug("roCurDevInf={0}", roCurDevInf.ToString());

                            // Only drives that have a drive letter and whose LTFS program holds no
                            // medium (DriveState NO_MEDIA, where the server asks the drive library
                            // for the media state) are compared; all others are passed over silently.
                            if (roCurDevInf.IsDriveLetterAssigned && roCurDevInf.DriveState == EDriveState.NO_MEDIA)
                            {
                                EMediaState currentState = roCurDevInf.MediaState;
                                EMediaState previousState = GetPreviousMediaState(strKey);
                                if (currentState != previousState)
                                {
                                    Logger.LogMessage(MessageResources.LTFS60017I, previousState.ToString(), currentState.ToString());   // Media state is changed from <ARG1> to <ARG2>.
                                }

                                bool isNeededToMount = false;
                                // LOAD (an LTFS cartridge is loaded) always asks for a mount.
                                // NEED_INIT (a cartridge that needs formatting) asks for one only
                                // when the previous state was LOAD, NO_MEDIA or UNKNOWN. For
                                // example, a newly attached drive reporting NEED_INIT gets
                                // NO_MEDIA as its previous state and is mounted. Every other
                                // current state leaves isNeededToMount false.
                                switch (currentState)
                                {
                                case EMediaState.LOAD:
                                    isNeededToMount = true;
                                    break;
                                case EMediaState.NEED_INIT:
                                    switch (previousState)
                                    {
                                    case EMediaState.LOAD:
                                    case EMediaState.NO_MEDIA:
                                        isNeededToMount = true;
                                        break;
                                    default:
                                        isNeededToMount = (previousState == EMediaState.UNKNOWN);
                                        break;
                                    }
                                    break;
                                }

                                if (isNeededToMount)
                                {
// Notes: Post mount async with thraed
                                    WaitCallback roWorkItem = MountMedium;
                                    // Queued so that a mount, which may wait up to the mount
                                    // timeout, neither holds the monitor nor delays polling.
                                    ThreadPool.QueueUserWorkItem(roWorkItem, roCurDevInf.DriveLetter);
                                }
                            }
                        }
                    }
                }
            }
            catch( Exception exc )
            {
                HandleException(exc);
            }
            finally
            {
// Notes: Restart timer along [next local time of InternalResources.REGVAL_MediaInsertionCheckInterval] 
                if (false == m_isStopped)
                {
                    // Uses the interval read at the start of this tick; a stop flag set by now
                    // prevents the restart. It is re-armed before the monitor is released, so a
                    // stopping thread, which disposes the timer after taking the monitor, cannot
                    // dispose it in between.
                    m_roTimer.Interval = tsSpanPeriod.TotalMilliseconds;
                    m_roTimer.Start();
                }

                if (flgLockTaken)
                {
                    // The monitor is released last, so the next tick and a stopping thread can
                    // take it.
                    Monitor.Exit(this);
                }
            }

            Logger.Trace_ExitFunction();
        }

// private methods

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }

        #endregion　//Component Designer generated code
//□□□□□□□□□□□□□□□┒　　　　　　　　　　　　　　　　　┃
    }
//■■━━━━━━━━━━━━━━┛　　　　　　　　　　　　　　　　　┃
}
