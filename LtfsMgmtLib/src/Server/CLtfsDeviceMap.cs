/*
 * Keeps LTFS devices sorted and keyed by dotted SCSI notation, built from the LE or the SE device
 * enumeration. Drive-letter assignments and registry values are applied onto entries whose keys
 * match, and entries without a match are ignored. The whole map can be written back to the
 * registry table. Logging goes through a per-instance logger that defaults to the server logger,
 * and exceptions go to the shared handler.
 */
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace LtfsMgmtLib.Server
{
    public class CLtfsDeviceMap : SortedDictionary<string, CLtfsDevice>, IBase, ILogging
    {
        public ILogger Logger
        {
            get { return m_roLogger; }
            set { m_roLogger = value; }
        }

        public virtual void HandleException(Exception roExc, int nSkipStackFrame = 0)
        {
            // Adds one to the skip count so this wrapper's own frame is skipped along with the
            // frames the caller asked to skip.
            CBase.HandleException(Logger, roExc, nSkipStackFrame+1);
        }

        public static CLtfsDeviceMap CreateScsiMapFromDeviceList(IList<CLtfsDevice> roDeviceList)
        {
            CLtfsDeviceMap roMap = new CLtfsDeviceMap();

            foreach (CLtfsDevice roDevice in roDeviceList)
            {
                string strScsiNotation = roDevice.DottedScsiNotation;

                // Uses the indexer rather than Add, so a later device with the same SCSI notation
                // replaces the earlier one instead of throwing.
                roMap[strScsiNotation] = roDevice;
            }

            return roMap;
        }

        public static CLtfsDeviceMap CreateLtfsDeviceMap(bool isLeMode = false)
        {
            List<CLtfsDevice> roDeviceList = new List<CLtfsDevice>();

            if (isLeMode)
            {
                IList<CLtfsDevice> roList = Server.CLtfsLeDevice.CreateLtfsDeviceList();

                roDeviceList.AddRange(roList);
            }
            else
            {
                IList<CLtfsDevice> roList = Server.CLtfsSeDevice.CreateLtfsDeviceList();

                roDeviceList.AddRange(roList);
            }

            CLtfsDeviceMap roMap = CreateScsiMapFromDeviceList(roDeviceList);
            return roMap;
        }

        public void ApplyDriveLetterAssignment(IList<CLtfsDeviceInfo> roAssignmentList)
        {
            Logger.Trace_EnterFunction();
            Logger.Trace_Debug("count={0}", roAssignmentList.Count);

            foreach (CLtfsDeviceInfo roInfo in roAssignmentList)
            {
                CLtfsDevice roDevice;

                // Assignments whose SCSI notation is not in the map are skipped without logging.
                if (TryGetValue(roInfo.DottedScsiNotation, out roDevice))
                {
                    Logger.Trace_Debug("dev={0}", roDevice.ToString());

                    roDevice.ApplyDriveLetterAssignment(roInfo.DriveLetter, roInfo.OptionalArgs);
                }
            }
            Logger.Trace_ExitFunction();
        }

        public CLtfsDevice GetDeviceByDriveLetter(string strDriveLetter)
        {
            Logger.Trace_EnterFunction("drv='{0}'", strDriveLetter);

            CLtfsDevice roDevice = null;

            // A null or empty letter returns null without scanning; otherwise the linear scan
            // returns the first match in sorted key order.
            if (strDriveLetter != null && 0 < strDriveLetter.Length)
            {
                foreach (CLtfsDevice roDev in Values)
                {
                    if (roDev.DriveLetter.Equals(strDriveLetter))
                    {
                        roDevice = roDev;

                        Logger.Trace_Debug("found={0}", roDevice.ToString());
                        break;
                    }
                }
            }
            Logger.Trace_ExitFunction();

            return roDevice;
        }

        public void ReadRegValSet2()
        {
            Logger.Trace_EnterFunction();
            Logger.Trace_Debug("before={0}", this.ToString());

            IDictionary<string, CLtfsDeviceInfo> roInfoMap = CLtfsDeviceInfo.CreateDeviceMapFromRegistry();

            foreach (string strKey in roInfoMap.Keys)
            {
                CLtfsDevice roDevice;

                if (TryGetValue(strKey, out roDevice))
                {
                    // Passes the registry entry together with the names of the ERegValSet2
                    // members.
                    roDevice.CopyValuesFrom(roInfoMap[strKey], Enum.GetNames(typeof(CLtfsDeviceInfo.ERegValSet2)));
                }
            }
            Logger.Trace_Debug("after={0}", this.ToString());
            Logger.Trace_ExitFunction();
        }

        public void SaveToRegistry()
        {
            Logger.Trace_EnterFunction();
            Logger.Trace_Debug("this={0}", this.ToString());

            string strParentKey = InternalResources.REGKEY_LTFSMGR_DEVICETABLE;

            // Deletes the old tree first so entries from a larger earlier set don't remain. The
            // count is zeroed before writing, so a failure partway through leaves 0 rather than a
            // stale count.
            CMisc.DeleteRegistryKeyTree(strParentKey);
            Registry.SetValue(strParentKey, InternalResources.REGVAL_NumOfDevices, 0);

            Int32 nListIndex = 0;

            foreach (CLtfsDevice roDevice in Values)
            {
                // Indices follow sorted key order. Afterwards nListIndex equals the device count:
                // three devices write 0 to 2 and store 3.
                roDevice.SaveToRegistry(nListIndex++);
            }
            Registry.SetValue(strParentKey, InternalResources.REGVAL_NumOfDevices, nListIndex);
            Logger.Trace_ExitFunction();
        }

        // ---- private member ---- ///
        private ILogger m_roLogger = new CMgmtServerLogger();
    }
}
