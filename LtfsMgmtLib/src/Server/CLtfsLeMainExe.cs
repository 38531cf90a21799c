/*
 * Launches an external main executable for one drive, whose name comes from the registry, and
 * turns its standard-output lines into EResponse values. Lines are matched against
 * registry-configured pattern lists. OnMountStdout queues each response and signals an auto-reset
 * event; GetMainExeResponse waits on that event in timed rounds and dequeues. StartProcess starts
 * the process and, when patterns are configured, waits for a ready line. It then asks the
 * executable to mount through LtfsExeMessage, optionally checks for a failure line, and logs start
 * or failure codes. StopLtfsProcess asks the executable to terminate the drive, so it needs the
 * process created by StartProcess. Registry values are read once per instance, and an empty
 * pattern list disables the wait for that response.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using LtfsMgmtLib.AncientCode.PanelCommon;
using LtfsExeMessage = LtfsMgmtLib.AncientCode.LtfsManager.LtfsExeMessage;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtLib.Properties;

using LtfsMgmtRes.Properties;

namespace LtfsMgmtLib.Server
{
  #region  Internal Classes

  class CLtfsLeMainExe : CBase
  {
    #region  Enums

    /// <summary>
    /// The negative values describe how waiting ended without a matched line; values 1 through 5
    /// come from stdout pattern matches.
    /// </summary>
    public enum EResponse
    {
      RESPONSE_TIMEOUT = -2,
      PROCESS_TERMINATED = -1,
      NONE = 0,
      MOUNT_READY,
      MOUNT_UNACCEPTABLE,
      MOUNT_FAILED,
      END_OF_MOUNT,
      END_OF_UNMOUNT,
    }

    #endregion

    #region  Instance Members

    protected System.Collections.Generic.Dictionary<string, object> m_roRegValMap;
    protected string[] m_astrMountReadyPattern;
    protected string[] m_astrMountUnacceptablePattern;
    protected string[] m_astrMountFailedPattern;
    protected string[] m_astrEndOfMountPattern;
    protected string[] m_astrEndOfUnmountPattern;
    protected CLtfsLeDevice m_roDevice;
    protected Process m_roProcess;
    /// <summary>
    /// Set by the output-handler thread and awaited by GetMainExeResponse; each Set releases a
    /// single WaitOne and then resets itself.
    /// </summary>
    protected EventWaitHandle m_roResponseWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
    /// <summary>
    /// Shared between the output thread and the waiting thread, so every access locks on the queue
    /// itself.
    /// </summary>
    protected Queue<EResponse> m_roResponseQue = new Queue<EResponse>();

    #endregion

    #region  Properties

    /// <summary>
    /// (RO) Name of main process.
    /// </summary>
    public static string LtfsExeName
    {
      // Reads the registry on every access, with "ltfsmain.exe" supplied as the default value.
      get {
        Dictionary<string, object> roDefValMap = new Dictionary<string, object> {
          {InternalResources.REGVAL_LtfsLeExe, "ltfsmain.exe"}
        };
        Dictionary<string, object> roRegValMap = CMisc.GetRegistryValues(roDefValMap, InternalResources.REGKEY_LTFS_Main);
        string strExeName = roRegValMap[InternalResources.REGVAL_LtfsLeExe].ToString();

        return strExeName;
      }
    }

    /// <summary>
    /// (RO) Count of pipe retry.
    /// </summary>
    public int PipeRetryCount
    {
      // The stored value is unboxed with a cast, so it must be an int; the default is 30.
      get { return (int)m_roRegValMap[InternalResources.REGVAL_LtfsLeExePipeRetryCount]; }
    }

    /// <summary>
    /// (RO) Pipe retry interval by msec.
    /// </summary>
    public int PipeRetryInterval
    {
      get { return (int)m_roRegValMap[InternalResources.REGVAL_LtfsLeExePipeRetryInterval]; }
    }

    /// <summary>
    /// (RO) Working Directory.
    /// </summary>
    public string WorkingDir
    {
      get { return m_roRegValMap[InternalResources.REGVAL_LtfsLeExeWorkingDirectory].ToString(); }
    }

    /// <summary>
    /// (RO) System.Diagnostics.Process object of main process.
    /// </summary>
    public Process MainExeProcess
    {
      get { return m_roProcess; }
    }

    #endregion

    #region  Default Registry Root Keys, Value Names and Default Values

    /// <summary>
    /// With these defaults each wait lasts up to 30 rounds of 1000 ms, or 30 seconds. The empty
    /// arrays turn off every pattern-driven wait.
    /// </summary>
    protected static Dictionary<string, object> sm_roDefValMap
      = new Dictionary<string, object> {
        { InternalResources.REGVAL_LtfsLeExePipeRetryCount, 30 },
        { InternalResources.REGVAL_LtfsLeExePipeRetryInterval, 1000 },
        { InternalResources.REGVAL_LtfsLeExeWorkingDirectory, "" },
        { InternalResources.REGVAL_LtfsLeExeMountStdoutMount, new string[0] },
        { InternalResources.REGVAL_LtfsLeExeMountStdoutNomount, new string[0] },
        { InternalResources.REGVAL_LtfsLeExeMountStdoutUnmount, new string[0] },
        { InternalResources.REGVAL_LtfsLeExeMountStdoutTerminate, new string[0] },
        { InternalResources.REGVAL_LtfsLeExeUnmountStdoutTerminate, new string[0] }
      };

    #endregion

    #region  Construction

    public CLtfsLeMainExe(CLtfsLeDevice roLtfsLeDevice)
    {
      m_roDevice = roLtfsLeDevice;

      // Read once here, so registry changes made later are not seen by this instance's properties.
      m_roRegValMap
        = CMisc.GetRegistryValues(sm_roDefValMap, InternalResources.REGKEY_LTFS_Main);

      // The registry names differ from the responses: Mount means ready, Nomount means
      // unacceptable, Unmount means mount failed, and the two Terminate values mean end of mount
      // and end of unmount.
      m_astrMountReadyPattern = (string[])m_roRegValMap[InternalResources.REGVAL_LtfsLeExeMountStdoutMount];
      m_astrMountUnacceptablePattern = (string[])m_roRegValMap[InternalResources.REGVAL_LtfsLeExeMountStdoutNomount];
      m_astrMountFailedPattern = (string[])m_roRegValMap[InternalResources.REGVAL_LtfsLeExeMountStdoutUnmount];
      m_astrEndOfMountPattern = (string[])m_roRegValMap[InternalResources.REGVAL_LtfsLeExeMountStdoutTerminate];
      m_astrEndOfUnmountPattern = (string[])m_roRegValMap[InternalResources.REGVAL_LtfsLeExeUnmountStdoutTerminate];
    }

    #endregion

    #region  Process Control

    protected void OnMountStdout(Object roSender, DataReceivedEventArgs roStdout)
    {
      // Null Data marks the end of the output stream, and no response is queued for it.
      if (ReferenceEquals(roStdout.Data, null))
      {
        return;
      }

      string strMatchedPattern;
      
      // The lists are tested in a fixed order. The first list that matches decides the response,
      // so a single line queues at most one response.
      if (CMisc.IsMatchOneOf(roStdout.Data, m_astrMountReadyPattern, out strMatchedPattern))
      {
        lock (m_roResponseQue)
        {
          m_roResponseQue.Enqueue(EResponse.MOUNT_READY);
        }
        m_roResponseWaitHandle.Set();
        return;
      }

      if (CMisc.IsMatchOneOf(roStdout.Data, m_astrMountUnacceptablePattern, out strMatchedPattern))
      {
        lock (m_roResponseQue)
        {
          m_roResponseQue.Enqueue(EResponse.MOUNT_UNACCEPTABLE);
        }
        m_roResponseWaitHandle.Set();
        return;
      }

      if (CMisc.IsMatchOneOf(roStdout.Data, m_astrMountFailedPattern, out strMatchedPattern))
      {
        lock (m_roResponseQue)
        {
          m_roResponseQue.Enqueue(EResponse.MOUNT_FAILED);
        }
        m_roResponseWaitHandle.Set();
        return;
      }

      if (CMisc.IsMatchOneOf(roStdout.Data, m_astrEndOfMountPattern, out strMatchedPattern))
      {
        lock (m_roResponseQue)
        {
          m_roResponseQue.Enqueue(EResponse.END_OF_MOUNT);
        }
        m_roResponseWaitHandle.Set();
        return;
      }

      if (CMisc.IsMatchOneOf(roStdout.Data, m_astrEndOfUnmountPattern, out strMatchedPattern))
      {
        lock (m_roResponseQue)
        {
          m_roResponseQue.Enqueue(EResponse.END_OF_UNMOUNT);
        }
        m_roResponseWaitHandle.Set();
        return;
      }
    }

    /// <summary>
    /// Waits for up to PipeRetryCount rounds of PipeRetryInterval ms each, for example 30 × 1000
    /// ms. It returns the first queued response, or RESPONSE_TIMEOUT when nothing arrives while the
    /// process keeps running. With a count of 0 it returns RESPONSE_TIMEOUT at once.
    /// </summary>
    protected EResponse GetMainExeResponse()
    {
      CMgmtException roException = null;
      EResponse eResponse = EResponse.RESPONSE_TIMEOUT;

      try
      {
        for (int i = 0; i < PipeRetryCount; i++)
        {
          bool isSignaled = m_roResponseWaitHandle.WaitOne(PipeRetryInterval);
          if (isSignaled)
          {
            lock (m_roResponseQue)
            {
              eResponse = m_roResponseQue.Dequeue();
            }
            break;
          }
          else if (m_roProcess.HasExited)
          {
            int intExitCode = m_roProcess.ExitCode;
            string strMessage = string.Format(MessageResources.LTFS60033E, m_roProcess.StartInfo.Arguments, intExitCode);
            Logger.LogMessage(strMessage);

            roException = CMgmtException.Create(strMessage, 1);
            roException.SetDataByDeviceInfo(m_roDevice);
            // The exit code travels in the exception data so callers can read it without parsing
            // the message.
            roException.Data[CMgmtException.GetDataKeyName(CMgmtException.EDataKey.ExitCode)] = intExitCode;
            break;
          }
        }
      }
      catch (Exception roE)
      {
        string strMessage = string.Format(MessageResources.LTFS60033E, m_roProcess.StartInfo.Arguments, roE.Message);
        Logger.LogMessage(strMessage);

        roException = CMgmtException.Create(strMessage, 1);
        roException.SetDataByDeviceInfo(m_roDevice);
      }

      if (!ReferenceEquals(roException, null))
      {
        throw roException;
      }

      return eResponse;
    }

    public void StartProcess(string strDriveLetter, string[] astrOptionalArgs,
        COutputReceivingState roStdoutReceivingState = null, COutputReceivingState roStderrReceivingState = null)
    {
      Logger.Trace_EnterFunction();
      string strExeName = LtfsExeName;
      // Each argument is wrapped in double quotes and joined by spaces, so {"E:", "x"} becomes
      // "E:" "x"; a null array gives no arguments.
      string strQuotedArguments
        = ReferenceEquals(astrOptionalArgs, null)
        ? ""
        : "\"" + string.Join("\" \"", astrOptionalArgs) + "\"";

      m_roProcess = new System.Diagnostics.Process();
      m_roProcess.StartInfo.FileName = strExeName;
      m_roProcess.StartInfo.Arguments = strQuotedArguments;
      m_roProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
      m_roProcess.StartInfo.WorkingDirectory = WorkingDir;
      // Shell execution must be off for the process's standard output to be redirected and
      // delivered through OutputDataReceived.
      m_roProcess.StartInfo.UseShellExecute = false;
      // The handler is attached before Start so no early ready line is lost; the finally block
      // detaches it again.
      m_roProcess.OutputDataReceived += OnMountStdout;
      COutputReceivingState.PrepareOutputReceive(roStdoutReceivingState, m_roProcess);
      COutputReceivingState.PrepareOutputReceive(roStderrReceivingState, m_roProcess);

      string strMessage;
      CMgmtException roCmException = null;
      Exception roException = null;

      Logger.LogMessage(MessageResources.LTFS60020D,
          new object[] { string.Format("Kick LTFSLE  {0} {1}", strExeName, strQuotedArguments) });

      int intMainExeProcessID = 0;
      try
      {
        // Clearing the queue first prevents responses left over from an earlier run being read as
        // this run's replies.
        m_roResponseQue.Clear();
        bool isStarted = m_roProcess.Start();
        if (!isStarted)
        {
          strMessage = string.Format(MessageResources.LTFS60033E, strQuotedArguments, isStarted);
          Logger.LogMessage(strMessage);

          roCmException = CMgmtException.Create(strMessage, 1);
          roCmException.SetDataByDeviceInfo(m_roDevice);
          throw roCmException;
        }
        // A non-zero id records that the process really started; later it decides whether the
        // failure code 60152 is sent.
        intMainExeProcessID = m_roProcess.Id;
        // The log text is the drive letter followed directly by the process id, for example "E"
        // and 1234 give "E1234".
        LtfsMgmtLib.AncientCode.PanelCommon.LogReport.SendLog(60151,
            string.Format("{0}{1}", strDriveLetter, intMainExeProcessID), LogReport.ltfs_log_levels.Special, true);

        COutputReceivingState.BeginOutputReceive(roStdoutReceivingState, m_roProcess);
        COutputReceivingState.BeginOutputReceive(roStderrReceivingState, m_roProcess);

        bool isEndOfMount = false;
        // Starting as true means an empty ready-pattern list skips the wait and mounts at once. A
        // timeout or any response other than MOUNT_READY leads to the mount-failure exception.
        bool isMountReady = true;

        if (0 < m_astrMountReadyPattern.Length)
        {
          EResponse eResponse = GetMainExeResponse();
          isMountReady = (eResponse == EResponse.MOUNT_READY);
        }

        if (isMountReady)
        {
          // コネクト

          LtfsExeMessage roMessage = new LtfsExeMessage();
          // Integer division gives whole seconds: 30 × 1000 ms gives 30, while 3 × 300 ms gives
          // 900 / 1000 = 0.
          int intTimeoutSec = (PipeRetryInterval * PipeRetryCount) / 1000;
          isEndOfMount = roMessage.MountMedia(strDriveLetter, intTimeoutSec);

          // Only a reported mount success with failure patterns configured triggers a second wait.
          // A timeout keeps the success; only MOUNT_FAILED reverses it.
          if (isEndOfMount && 0 < m_astrMountFailedPattern.Length)
          {
            EResponse eResponse2 = GetMainExeResponse();
            if (eResponse2 == EResponse.MOUNT_FAILED)
            {
              isEndOfMount = false;
            }
          }
        }

        if (!isEndOfMount)
        {
          strMessage = string.Format(MessageResources.LTFS60125E, "Mount");
          Logger.LogMessage(strMessage);

          roCmException = CMgmtException.Create(strMessage, 1);
          roCmException.SetDataByDeviceInfo(m_roDevice);
          // Thrown inside the try, so the CMgmtException clause below catches it and it is handled
          // like every other failure.
          throw roCmException;
        }

      }
      catch (CMgmtException roE) {
        roException = roE;
      }
      catch (Exception roE)
      {
        // Exceptions that are not already CMgmtException are wrapped, so callers only ever see
        // CMgmtException from this method.
        strMessage = string.Format(MessageResources.LTFS60033E, strQuotedArguments, roE.Message);
        Logger.LogMessage(strMessage);

        roCmException = CMgmtException.Create(strMessage, 1);
        roCmException.SetDataByDeviceInfo(m_roDevice);
        roException = roCmException;
      }
      finally
      {
        // Detached on success and on failure alike, so later output lines no longer queue
        // responses.
        m_roProcess.OutputDataReceived -= OnMountStdout;
      }

      if (!ReferenceEquals(roException, null))
      {
        // Code 60152 is sent only when the process actually started. Errors from that logging call
        // are ignored so the original exception is the one that propagates.
        if (intMainExeProcessID != 0)
        {
          // マウント失敗を 60152 で放出する
          try
          {
              LtfsMgmtLib.AncientCode.PanelCommon.LogReport.SendLog(60152,
                    string.Format("{0}{1}", strDriveLetter, intMainExeProcessID),
                    LogReport.ltfs_log_levels.Special, true);
          }
          catch (Exception){}
        }
        throw roException;
      }

      // Reached only on success, because every failure path throws above.
      Logger.Trace_ExitFunction();
    }

    public void StopLtfsProcess(COutputReceivingState roStdoutReceivingState = null, COutputReceivingState roStderrReceivingState = null)
    {
      // With no end-of-unmount patterns configured, output reception is cancelled; otherwise it is
      // resumed while the drive terminates.
      if (m_astrEndOfUnmountPattern.Length == 0)
      {
        COutputReceivingState.CancelOutputReceive(roStdoutReceivingState, m_roProcess);
        COutputReceivingState.CancelOutputReceive(roStderrReceivingState, m_roProcess);
      }
      else
      {
        COutputReceivingState.ResumeOutputReceive(roStdoutReceivingState, m_roProcess);
        COutputReceivingState.ResumeOutputReceive(roStderrReceivingState, m_roProcess);
      }

      LtfsExeMessage roMessage = new LtfsExeMessage();
      // A false result means termination was not confirmed within the 10-second limit.
      bool ret = roMessage.TerminateDrive(m_roDevice.DriveLetter, false, 10); // 10 sec timeout

      if (!ret)
      {
        // Throwing here skips the stop log codes below.
        throw CLtfsDriveInterfaceException.Create(m_roDevice, ret, 1);
      }

      try
      {
        // Sends 60152 with the drive letter joined to the device's recorded process id, then 60153
        // with the drive letter alone. Logging errors are ignored so a completed stop is not
        // reported as failed.
        LogReport.SendLog(60152,
          string.Format("{0}{1}", m_roDevice.DriveLetter, m_roDevice.LtfsExePID), LogReport.ltfs_log_levels.Special, true);
        LogReport.SendLog(60153,
          m_roDevice.DriveLetter, LogReport.ltfs_log_levels.Special, true);
      }
      catch (Exception){}
    }

    #endregion
  }

  #endregion

}
