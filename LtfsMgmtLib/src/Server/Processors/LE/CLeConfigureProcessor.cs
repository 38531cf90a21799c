/*
 * Changes the drive letters of LE drives while collecting the stdout and stderr output that each
 * change produces. The constructor reads filter, terminator, buffer-size and timeout settings from
 * the registry. TryLock checks for letter conflicts and locks each changed drive. MainProcess
 * applies each change, waits for its output to end, and keeps the output states on the device only
 * while it still has a letter. The first failing drive stops the loop, but the device list is
 * still reported before the exception is thrown again.
 */
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtLib.Properties;
using LtfsMgmtLib.Requests.LE;
using LtfsMgmtLib.Requester;
using LtfsMgmtRes.Properties;
using System;
using System.Collections.Generic;

namespace LtfsMgmtLib.Server.Processors.LE
{
    internal class CLeConfigureProcessor : CLeMgmtProcessor
    {
        /// <summary>
        /// Changed devices keyed by dotted SCSI notation, filled in TryLock and walked in
        /// MainProcess.
        /// </summary>
        private Dictionary<string, CLtfsDevice> m_roToBeChangedMap = null;
        private IDictionary<string, CLtfsDeviceInfo> m_roConfigMap = null;
        /// <summary>
        /// Registry settings read once in the constructor; MainProcess takes filters and
        /// terminators from it for every drive.
        /// </summary>
        private Dictionary<string, object> m_roRegValMap = null;

        // Construction
        public CLeConfigureProcessor() : base()
        {
            // Each default also fixes the type the casts expect: string arrays for filters and
            // terminators, an int for the buffer size and a TimeSpan for the timeout.
            Dictionary<string, object> roDefaultRegValMap = new Dictionary<string, object>()
            {
                { InternalResources.REGVAL_LtfsLeExeStdoutFilterIn,                         new string[] {} },
                { InternalResources.REGVAL_LtfsLeExeStderrFilterIn,                         new string[] {} },
                { InternalResources.REGVAL_LtfsLeExeStdoutFilterOut,                        new string[] {} },
                { InternalResources.REGVAL_LtfsLeExeStderrFilterOut,                        new string[] {} },
                { InternalResources.REGVAL_LtfsLeExeStdoutTerminator,                       new string[] {} },
                { InternalResources.REGVAL_LtfsLeExeStderrTerminator,                       new string[] {} },
                { InternalResources.REGVAL_LtfsLeExeMountStdoutTerminate,                   new string[] {} },
                { InternalResources.REGVAL_LtfsLeExeMountStderrTerminate,                   new string[] {} },
                { InternalResources.REGVAL_LtfsLeExeUnmountStdoutTerminate,                 new string[] {} },
                { InternalResources.REGVAL_LtfsLeExeUnmountStderrTerminate,                 new string[] {} },
                { InternalResources.REGVAL_LtfsLeExeOutputBufferSize,                       1                      },
                { InternalResources.REGVAL_LtfsLeExeOutputReceiverTimeout,                  new TimeSpan(0, 0, 0, 0, -1) }
            };
            // Settings come from REGKEY_LTFS_Main and fall back to these defaults; a value of
            // another type makes the casts below throw, so no processor is built.
            m_roRegValMap = CMisc.GetRegistryValues(roDefaultRegValMap, InternalResources.REGKEY_LTFS_Main);
            m_nOutputBufferSize = (int)m_roRegValMap[InternalResources.REGVAL_LtfsLeExeOutputBufferSize];
            // The default of -1 ms is the value .NET uses for an unbounded wait.
            m_voOutputReceiverTimeout = (TimeSpan)m_roRegValMap[InternalResources.REGVAL_LtfsLeExeOutputReceiverTimeout];
        }

        // Construction
        public static CMgmtProcessor Create()
        {
            return new CLeConfigureProcessor();
        }

        // Properties
        public CLeConfigureRequest Request
        {
            get
            {
                return (CLeConfigureRequest)base.Request;
            }
        }

        // Operations
        protected override bool TryLock(out CRequesterID roLockOwner)
        {
            // Initialization
            m_roToBeChangedMap = new Dictionary<string,CLtfsDevice>();
            // Keys are dotted SCSI notation, the same keys the device map and m_roToBeChangedMap
            // use.
            m_roConfigMap = CLtfsDeviceInfo.CreateScsiMapFromDeviceList(Request.DeviceList);

            // Check drive letter conflictions
            foreach (CLtfsDeviceInfo roConfigInfo in m_roConfigMap.Values)
            {
                CLtfsDevice roManagedDevice;
                if (MgmtState.DeviceMap.TryGetValue(roConfigInfo.DottedScsiNotation, out roManagedDevice) &&
                    !roManagedDevice.DriveLetter.Equals(roConfigInfo.DriveLetter))
                {
                    m_roToBeChangedMap[roManagedDevice.DottedScsiNotation] = roManagedDevice;

                    // Check if others use the same drive letter
                    roManagedDevice = MgmtState.DeviceMap.GetDeviceByDriveLetter(roConfigInfo.DriveLetter);
                    if (!ReferenceEquals(roManagedDevice, null) &&
                        !m_roConfigMap.ContainsKey(roManagedDevice.DottedScsiNotation))
                    {
                        throw CConfigurationException.Create(string.Format(MessageResources.LTFS60231E, roConfigInfo.DriveLetter, roConfigInfo.FriendlyDeviceName, roManagedDevice.FriendlyDeviceName), 1);
                    }
                }
            }

            // Check drive letter duplication
            Dictionary<string, CLtfsDevice> roDriveLetterMap = new Dictionary<string,CLtfsDevice>();
            foreach (string dottedScsiNotation in m_roToBeChangedMap.Keys)
            {
                string strDriveLetter = m_roConfigMap[dottedScsiNotation].DriveLetter;
                // Drives removing their letter are never compared; among the rest, two changed
                // drives asking for one letter are refused.
                if (1 <= strDriveLetter.Length)
                {
                    CLtfsDevice roManagedDevice;
                    if (roDriveLetterMap.TryGetValue(strDriveLetter, out roManagedDevice))
                    {
                        throw CConfigurationException.Create(string.Format(MessageResources.LTFS60231E, strDriveLetter, m_roToBeChangedMap[dottedScsiNotation].FriendlyDeviceName, roManagedDevice.FriendlyDeviceName), 1);
                    }
                    roDriveLetterMap[strDriveLetter] = m_roToBeChangedMap[dottedScsiNotation];
                }
            }

            // Try acquiring lock
            return MgmtState.DeviceLockMap.TryLock(m_roToBeChangedMap.Keys, Request.RequesterID, out roLockOwner);
        }

        /// <summary>
        /// Runs only after a successful TryLock, so m_roToBeChangedMap is set.
        /// </summary>
        protected override void ReleaseLock()
        {
            MgmtState.DeviceLockMap.ReleaseLock(m_roToBeChangedMap.Keys, Request.RequesterID);
        }

        /// <summary>
        /// Empty so that the base lookup by the request's single drive letter, which throws when no
        /// device has it, is skipped.
        /// </summary>
        protected override void PreProcess()
        {
            // Do nothing
        }

        protected override void MainProcess()
        {
            Logger.Trace_EnterFunction();

            Exception roException = null;

            // One array reused for every drive, holding that drive's stdout and stderr states for
            // the waits below.
            COutputReceivingState[] aOutputReceivingState = new COutputReceivingState[2];
            foreach (KeyValuePair<string, CLtfsDevice> item in m_roToBeChangedMap)
            {
                try
                {
                    string strDriveLetter = m_roConfigMap[item.Key].DriveLetter;
                    string[] arrOptionalArgs = m_roConfigMap[item.Key].OptionalArgs;
                    CLtfsDevice roDevice = item.Value;

                    // Create output receiving state
                    if (ReferenceEquals(roDevice.StdoutState, null))
                    {
                        // A drive without stored states gets new ones filtered by the registry
                        // lists; a drive with stored states reuses them along with their filters.
                        m_roStdoutState = COutputReceivingState.CreateStdoutReceivingState();
                        m_roStdoutState.FilterIn = (string[])m_roRegValMap[InternalResources.REGVAL_LtfsLeExeStdoutFilterIn];
                        m_roStdoutState.FilterOut = (string[])m_roRegValMap[InternalResources.REGVAL_LtfsLeExeStdoutFilterOut];
                    }
                    else
                    {
                        m_roStdoutState = roDevice.StdoutState;
                    }
                    // The handler is set on reused states too, so their output reaches this
                    // processor.
                    m_roStdoutState.OutputReceivedEventHandler = OnStdoutReceived;
                    if (ReferenceEquals(roDevice.StderrState, null))
                    {
                        m_roStderrState = COutputReceivingState.CreateStderrReceivingState();
                        m_roStderrState.FilterIn = (string[])m_roRegValMap[InternalResources.REGVAL_LtfsLeExeStderrFilterIn];
                        m_roStderrState.FilterOut = (string[])m_roRegValMap[InternalResources.REGVAL_LtfsLeExeStderrFilterOut];
                    }
                    else
                    {
                        m_roStderrState = roDevice.StderrState;
                    }
                    m_roStderrState.OutputReceivedEventHandler = OnStderrReceived;

                    // Set output message terminator
                    if (string.IsNullOrEmpty(strDriveLetter))
                    {
                        // An empty letter means the change removes the letter, so the unmount
                        // terminators apply; otherwise the mount terminators do.
                        m_roStdoutState.Terminator = (string[])m_roRegValMap[InternalResources.REGVAL_LtfsLeExeUnmountStdoutTerminate];
                        m_roStderrState.Terminator = (string[])m_roRegValMap[InternalResources.REGVAL_LtfsLeExeUnmountStderrTerminate];
                    }
                    else
                    {
                        m_roStdoutState.Terminator = (string[])m_roRegValMap[InternalResources.REGVAL_LtfsLeExeMountStdoutTerminate];
                        m_roStderrState.Terminator = (string[])m_roRegValMap[InternalResources.REGVAL_LtfsLeExeMountStderrTerminate];
                    }
                    // An empty chosen list falls back to the general terminator; example: removing
                    // a letter with no unmount terminator set uses LtfsLeExeStdoutTerminator,
                    // which may itself be empty.
                    if (m_roStdoutState.Terminator.Length <= 0)
                    {
                        m_roStdoutState.Terminator = (string[])m_roRegValMap[InternalResources.REGVAL_LtfsLeExeStdoutTerminator];
                    }
                    if (m_roStderrState.Terminator.Length <= 0)
                    {
                        m_roStderrState.Terminator = (string[])m_roRegValMap[InternalResources.REGVAL_LtfsLeExeStderrTerminator];
                    }

                    aOutputReceivingState[0] = m_roStdoutState;
                    aOutputReceivingState[1] = m_roStderrState;

                    // The states are handed to the change so its output reaches them; the wait
                    // below uses the timeout read in the constructor.
                    roDevice.ApplyDriveLetterAssignment(strDriveLetter, arrOptionalArgs, m_roStdoutState, m_roStderrState);

                    COutputReceivingState.WaitForOutputTermination(aOutputReceivingState, m_voOutputReceiverTimeout);
                    // States stay on the device only while it has a letter, so a later change
                    // reuses them; removing the letter drops them, and the next assignment creates
                    // fresh ones.
                    if (roDevice.IsDriveLetterAssigned)
                    {
                        roDevice.StdoutState = m_roStdoutState;
                        roDevice.StderrState = m_roStderrState;
                    }
                    else
                    {
                        roDevice.StdoutState = null;
                        roDevice.StderrState = null;
                    }
                }
                catch (Exception e)
                {
                    const int MSEC_WAIT_ERROR_TERMINATION = 10000;
                    // After a failure the wait is bounded at 10000 ms, as the constant's name
                    // gives, and the loop stops, leaving the later drives unchanged.
                    COutputReceivingState.WaitForOutputTermination(aOutputReceivingState, MSEC_WAIT_ERROR_TERMINATION);

                    roException = e;
                    break;
                }
            }

            // Report the result
            {
                // The list is rebuilt from the whole device map even after a failure, so the
                // caller sees each drive's letter as it now stands.
                IList<CLtfsDeviceInfo> roDeviceList = Request.DeviceList;
                roDeviceList.Clear();
                foreach (KeyValuePair<string, CLtfsDevice> item in MgmtState.DeviceMap)
                {
                    CLtfsDeviceInfo roDeviceInfo = new CLtfsDeviceInfo(item.Value);
                    roDeviceList.Add(roDeviceInfo);
                }
            }

            if (!ReferenceEquals(roException, null))
            {
                // Rethrown after the report so that ProcessRequest records it as the request's
                // LastFault.
                throw roException;
            }

            Logger.Trace_ExitFunction();
        }
    }
}
