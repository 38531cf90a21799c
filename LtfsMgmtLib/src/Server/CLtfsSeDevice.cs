/*
 * Represents one LTFS-capable tape drive on the server and carries out its operations through the
 * driver interface, the manager messages and the LtfsTools runners. CreateLtfsDeviceList finds
 * drives in the registry's SCSI device map, and RefreshInquiryData later re-reads the same inquiry
 * fields. StartLtfsProcess and StopLtfsProcess assign and release a drive letter, saving
 * DriveLetter, AssignCount and LtfsExePID to the registry; most medium operations then address the
 * drive by that DriveLetter. Check, rollback, format and unformat build an argument string, run it
 * through LtfsTools, and on failure throw CLtfsDriveInterfaceException carrying the returned event
 * ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Requests;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtLib.AncientCode;
using LtfsMgmtLib.AncientCode.PanelCommon;
using LogReport = LtfsMgmtLib.AncientCode.PanelCommon.LogReport;
using LtfsMessage = LtfsMgmtLib.AncientCode.PanelCommon.LtfsExeMessage;
using ManagerMessage = LtfsMgmtLib.AncientCode.LtfsManager.LtfsExeMessage;
using Misc = LtfsMgmtLib.AncientCode.PanelCommon.Misc;

namespace LtfsMgmtLib.Server
{
    public class CLtfsSeDevice : CLtfsDevice
    {
#region        Member
        /// <summary>
        /// Member names here are used, through ToString, as the serialization key strings below, so
        /// renaming a member changes the stored key.
        /// </summary>
        private enum EKN // Enum for the Key Names for Serialization
        {
            WasAppendOnly,
            ModelName,
            VendorName,
            LtfsExePID
        };
        /// <summary>
        /// Maps each key this class adds to serialized data to the assembly-qualified name of the
        /// value type stored under it, e.g. "LtfsExePID" to the int type.
        /// </summary>
        protected static readonly Dictionary<string, String> sm_roClassUniqKeySet = new Dictionary<String, String>()
        {
            {EKN.WasAppendOnly.ToString(), typeof(bool).AssemblyQualifiedName},
            {EKN.ModelName.ToString(), typeof(string).AssemblyQualifiedName},
            {EKN.VendorName.ToString(), typeof(string).AssemblyQualifiedName},
            {EKN.LtfsExePID.ToString(), typeof(int).AssemblyQualifiedName}
        };
        private ILogger m_roLogger = new CMgmtServerLogger();
#endregion                                                  // Member

#region        Accessor-Method
        public CLtfsSeDevice()
            :base()
        { }
        /// <summary>
        /// Rebuilds a device from a serialized property set; the base constructor does the reading.
        /// </summary>
        protected CLtfsSeDevice( CPropertySet roSrc )
            :base( roSrc )
        { }
        /// <summary>
        /// Starts a device from SCSI registry data; CreateLtfsDeviceList uses this and then fills
        /// the inquiry fields itself.
        /// </summary>
        protected CLtfsSeDevice( CScsiDeviceInfo roSrc )
            :base( roSrc )
        { }
#endregion                                                  // Accessor-Method

#region        Property
        public override string LtfsExeName
        {
            get
            {
                String strPath, strName;
                // Only the returned path is used; the separate path and name outputs are
                // discarded.
                String strFoundPath = LtfsMgmtLib.AncientCode.LtfsManager.RegistryAccess.GetLtfsExe(out strPath, out strName);

                return strFoundPath;
            }
        }
#endregion                                                  // Property

#region        Creator
        /// <summary>
        /// Walks every SCSI device in the registry map, asks the driver for its inquiry data and
        /// returns new devices only for drives flagged LTFS-supported; an empty map gives an empty
        /// list.
        /// </summary>
        public static IList<CLtfsDevice> CreateLtfsDeviceList()
        {
            List<CLtfsDevice> roLtfsDeviceList = new List<CLtfsDevice>();

            IDictionary<string, CScsiDeviceInfo> roMap = CScsiDeviceInfo.CreateDeviceMapFromRegistry();
            foreach (KeyValuePair<string, CScsiDeviceInfo> oElem in roMap)
            {
                bool flgLtfsSupported;
                string strDotted = oElem.Value.DottedScsiNotation;
                string strDeviceName, strModelName, strVendoName, strVendoRevInfo, strVendoDeviceSerial;
                int iResult = CLtfsDriverInterface.GetInfo(
                    strDotted, out flgLtfsSupported,
                    out strDeviceName, out strModelName, out strVendoName, out strVendoRevInfo, out strVendoDeviceSerial);

                // Only NOT_FOUND and NOT_VALID skip a device outright; any other result code,
                // including nonzero ones, still adds the device when the supported flag is set.
                switch (iResult)
                {
                case (int)EDriveInterfaceErrorCode.NOT_FOUND:
                case (int)EDriveInterfaceErrorCode.NOT_VALID:
                    // 対象外です.
                    break;

                default:
                    if (flgLtfsSupported)
                    {
                        CLtfsSeDevice roLtfsDevice = new CLtfsSeDevice( oElem.Value );
                        roLtfsDevice.DeviceName = strDeviceName;
                        roLtfsDevice.ModelName = strModelName;
                        roLtfsDevice.VendorName = strVendoName;
                        roLtfsDevice.DriveFirmware = strVendoRevInfo;
                        roLtfsDevice.DriveSerial = strVendoDeviceSerial;
                        // Media state is not queried during discovery; it stays UNKNOWN until
                        // RefreshMediaState runs.
                        roLtfsDevice.MediaState = EMediaState.UNKNOWN;
                        // The identifier is the plain concatenation of vendor, model and revision,
                        // e.g. "V" + "M" + "1.0" gives "VM1.0".
                        roLtfsDevice.Identifier = strVendoName + strModelName + strVendoRevInfo;

                        roLtfsDeviceList.Add( roLtfsDevice );
                    }
                    break;
                }
            }

            return roLtfsDeviceList;
        }
#endregion        Creator
#region        Operation

        /// <summary>ドライブのデバイス情報を取得して保存します。</summary>
        public override int RefreshInquiryData()
        {
            bool flgLtfsSupported;
            string strDotted = DottedScsiNotation;
            string strDeviceName, strModelName, strVendoName, strVendoRevInfo, strVendoDeviceSerial;
            int iResult;
            // Same driver query as discovery, but stored fields change only when the call returns
            // 0; for any other code the old values stay and the code is passed back to the caller.
            iResult = CLtfsDriverInterface.GetInfo(
                strDotted, out flgLtfsSupported,
                out strDeviceName, out strModelName, out strVendoName, out strVendoRevInfo, out strVendoDeviceSerial);

            switch (iResult)
            {
            case (int)EDriveInterfaceErrorCode.NOT_FOUND:
            case (int)EDriveInterfaceErrorCode.NOT_VALID:
                // 対象外です.
                break;

            case 0:
                if (!DeviceName.Equals(strDeviceName))
                {
                    DeviceName = strDeviceName;
                }
                if (!ModelName.Equals(strModelName))
                {
                    ModelName = strModelName;
                }
                if (!VendorName.Equals(strVendoName))
                {
                    VendorName = strVendoName;
                }
                if (!DriveFirmware.Equals(strVendoRevInfo))
                {
                    DriveFirmware = strVendoRevInfo;
                }
                if (!DriveSerial.Equals(strVendoDeviceSerial))
                {
                    DriveSerial = strVendoDeviceSerial;
                }
                string strIdentifier;
                // Built with the same vendor + model + revision rule as in CreateLtfsDeviceList,
                // so refreshed and discovered devices compare alike.
                strIdentifier = strVendoName + strModelName + strVendoRevInfo;
                if (!Identifier.Equals(strIdentifier))
                {
                    Identifier = strIdentifier;
                }
                break;
            }

            return iResult;
        }

        /// <summary>LTFS プロセスを起動します。</summary>
        protected override void StartLtfsProcess( string strDriveLetter, string[] astrOptionalArgs, COutputReceivingState roStdoutReceivingState = null, COutputReceivingState roStderrReceivingState = null )
        {
            bool flgSuccess, flgAppendOnlyMode;
            // Append-only mode is read and recorded in WasAppendOnly before the process starts,
            // then switched off; if the read fails, neither is done.
            int iResult = CLtfsDriverInterface.GetAppendOnlyMode( this, out flgAppendOnlyMode );
            if (iResult == 0)
            {
                WasAppendOnly = flgAppendOnlyMode;
                if (flgAppendOnlyMode)
                {
                    CLtfsDriverInterface.SetAppendOnlyMode(this, false);
                }
            }

            RefreshInquiryData();

            {
                // The previous count and letter are kept so they can be restored if the launch
                // fails.
                int iWkAssignCount = this.AssignCount;
                string strWkLetter = this.DriveLetter;

                this.AssignCount = iWkAssignCount + 1;
                this.DriveLetter = strDriveLetter;
                // The new letter and count are written to the registry before the launch;
                // DeviceIndexPlusOne is one-based, so 1 saves at index 0.
                this.SaveToRegistry( this.DeviceIndexPlusOne - 1, true );

                ACDriveTable drivetable = new ACDriveTable( this );
                // ACDriveTable is built from this device after the registry save, so it is created
                // with the new letter and count.
                flgSuccess = drivetable.KickLtfsExe();
                if (flgSuccess)
                {
                    this.DriveLetter = strDriveLetter;
                    // The started process's id is kept in LtfsExePID and cleared to 0 again by
                    // StopLtfsProcess.
                    this.LtfsExePID = drivetable.ltfs_exe.Id;
                    LogReport.SendLog(
                        60151, String.Format("{0}{1}", DriveLetter, LtfsExePID),
                        LogReport.ltfs_log_levels.Special, true );
                }
                else
                {
                    // On a failed launch the count and letter go back to their earlier values and
                    // the registry is rewritten, leaving the saved state as before the call.
                    this.AssignCount = iWkAssignCount;
                    this.DriveLetter = strWkLetter;
                    this.SaveToRegistry( this.DeviceIndexPlusOne - 1, true );
                }
            }

            // The exception is raised only after the rollback of the registry state, so callers
            // see a failure with the old letter already restored.
            if (!flgSuccess)
            {
                throw CLtfsDriveInterfaceException.Create( this, flgSuccess );
            }
        }

        /// <summary>LTFS プロセスを終了します。</summary>
        protected override void StopLtfsProcess( COutputReceivingState roStdoutReceivingState = null, COutputReceivingState roStderrReceivingState = null )
        {
            ManagerMessage message = new ManagerMessage();
            // Asks the manager to terminate the LTFS process serving this drive letter; the result
            // decides whether the local state is cleared.
            bool flgSuccess = message.TerminateDrive(
                this.DriveLetter, true,
                10 );

            if (flgSuccess)
            {
                // log.
                LogReport.SendLog(
                    60152, String.Format("{0}{1}", DriveLetter, LtfsExePID),
                    LogReport.ltfs_log_levels.Special, true );
                LogReport.SendLog(
                    60153, DriveLetter,
                    LogReport.ltfs_log_levels.Special, true );

                // Reset information.
                DriveLetter = "";
                // The letter and PID are cleared and saved only after a successful stop; on
                // failure they stay as they were and an exception follows.
                LtfsExePID = 0;
                SaveToRegistry( this.DeviceIndexPlusOne - 1, true );

                // Append-only mode is switched off here whatever WasAppendOnly holds; an error
                // from this step goes to HandleException and does not undo the stop.
                try
                {
                    // if drive was in append mode, unset it.
                    CLtfsDriverInterface.SetAppendOnlyMode(this, false);
                }
                catch (Exception oLtfsMgmtLibEx)
                {
                    this.HandleException( oLtfsMgmtLibEx, 0 );
                }
            }

            if (!flgSuccess)
            {
                throw CLtfsDriveInterfaceException.Create( this, flgSuccess );
            }
        }

        /// <summary>
        /// Asks the manager to mount the medium on this device's drive letter and throws
        /// CLtfsDriveInterfaceException when it reports failure.
        /// </summary>
        public void MountMedium()
        {
            ManagerMessage message = new ManagerMessage();
            bool result = message.MountMedia(
                this.DriveLetter,
                10 );

            if (!result)
            {
                throw CLtfsDriveInterfaceException.Create( this, result );
            }
        }

        /// <summary>
        /// Requests an unmount tagged with the operation it prepares for; the purpose also selects
        /// the operation name used in a medium-in-use error.
        /// </summary>
        public void UnmountMedium( LtfsMessage.REQUEST_PURPOSE ePurpose )
        {
            LtfsMessage message = new LtfsMessage();
            bool flgUseLevel = false;
            string strEventID = "";
            string strBusy;
            bool flgSuccess = message.UnmountMedia(
                this.DriveLetter, ePurpose,
                ref strEventID,
                out strBusy, out flgUseLevel);

            if (!flgSuccess)
            {
                // flgUseLevel set by a failed unmount leads to CMediumInUseException naming the
                // blocked operation; without it the failure is reported as a drive-interface error
                // with the event ID.
                if (flgUseLevel)
                {
                    string strOpE;
                    switch (ePurpose)
                    {
                    case LtfsMessage.REQUEST_PURPOSE.Check:
                        strOpE = LtfsMgmtRes.Properties.StringResources.operationCheck;
                        break;
                    case LtfsMessage.REQUEST_PURPOSE.Eject:
                        strOpE = LtfsMgmtRes.Properties.StringResources.operationEject;
                        break;
                    case LtfsMessage.REQUEST_PURPOSE.Format:
                        strOpE = LtfsMgmtRes.Properties.StringResources.operationFormat;
                        break;
                    case LtfsMessage.REQUEST_PURPOSE.Rollback:
                        strOpE = LtfsMgmtRes.Properties.StringResources.operationRollback;
                        break;
                    // Purposes other than the four listed give an empty operation name.
                    default:
                        strOpE = "";
                        break;
                    }

                    throw CMediumInUseException.Create( this, strOpE );
                }
                throw CLtfsDriveInterfaceException.Create( this, strEventID );
            }
        }
        /// <summary>
        /// The four wrappers below differ only in the purpose passed to UnmountMedium.
        /// </summary>
        public void UnmountMediumForCheck()
        {
            this.UnmountMedium( LtfsMessage.REQUEST_PURPOSE.Check );
        }
        public void UnmountMediumForEject()
        {
            this.UnmountMedium( LtfsMessage.REQUEST_PURPOSE.Eject );
        }
        public void UnmountMediumForFormat()
        {
            this.UnmountMedium( LtfsMessage.REQUEST_PURPOSE.Format );
        }
        public void UnmountMediumForRollback()
        {
            this.UnmountMedium( LtfsMessage.REQUEST_PURPOSE.Rollback );
        }

        /// <summary>メディアをイジェクトします。</summary>
        public void EjectMedium()
        {
            string strEventID = "";
            bool flgOk = false;
            // The media state is refreshed right after the eject attempt, whether it succeeded or
            // not, and both the message choice and the unmount step depend on that new state.
            int iResultEject = CLtfsDriverInterface.Eject( this );
            RefreshMediaState();

            // For a failed eject, an empty drive or one needing init gives a fixed message;
            // otherwise the code and state are recorded, e.g. rc=5 with state LOAD gives "Eject
            // failed. rc=5 state=LOAD".
            if (iResultEject != 0)
            {
                switch (this.MediaState)
                {
                case EMediaState.NO_MEDIA:
                case EMediaState.NEED_INIT:
                    strEventID = "No medium to eject.";
                    break;
                default:
                    strEventID = string.Format("Eject failed. rc={0} state={1}", iResultEject, MediaState.ToString());
                    break;
                }
            }

            // The LTFS side is told of the removal only when the medium is no longer loaded; if it
            // still reports LOAD, flgOk stays false.
            if (MediaState != EMediaState.LOAD)
            {
                LtfsMessage message = new LtfsMessage();
                flgOk = message.UnmountMediaForEjected(DriveLetter, ref strEventID);
            }

            // Either a nonzero eject code or a missing or failed unmount notice throws, so a zero
            // code with the medium still LOAD also throws, with an empty event ID.
            if (iResultEject != 0 || !flgOk)
            {
                throw CLtfsDriveInterfaceException.Create( this, strEventID );
            }
        }

        public override void RefreshMediaState()
        {
            Logger.Trace_EnterFunction();

            MediaState = CLtfsDriverInterface.CheckCartridgeLoaded(this);

            Logger.Trace_ExitFunction();
        }

        public List<CRollbackPoint> GetRollbackPoints()
        {
            this.Logger.Trace_EnterFunction();

            // Builds the tool argument that lists rollback points by walking generations forward
            // on this drive's SCSI address.
            String strArg = String.Format(
                "--backend={0} --list-rollback-points --traverse=forward {1}",
                RegistryAccess.GetBackend(), this.DottedScsiNotation);

            LtfsTools ltfsTools = new LtfsTools();
            ArrayList rollbacks = new ArrayList();
            String strEventID = "";
            // Output lines come back in rollbacks; a false result throws with the tool's event ID
            // and no points are parsed.
            bool flgSuccess = ltfsTools.KickCheckExeGetList(
                strArg, ref rollbacks, ref strEventID,
                LtfsTools.CHECK_TYPE.ROLLBACK_LIST,
                this.DriveLetter );

            if ( ! flgSuccess )
            {
                throw CLtfsDriveInterfaceException.Create( this, strEventID );
            }

            // It may be output more than one log when version is multiple. (e.g. and latest version, former version)
            // Hence, when there is the same generation, it is necessary to make into one data.
            SortedList<int, string> rollbackList = new SortedList<int, string>();

            // Lines not matching the resources' pattern are ignored; matching lines must provide
            // generation, date and time groups.
            foreach (String strLog in rollbacks)
            {
                Regex oRegex = new Regex( LtfsMgmtLib.Properties.InternalResources.REGEX_PARSE_ROLLBACK_POINT );
                Match oMatch = oRegex.Match( strLog );
                if ( oMatch.Success )
                {
                    GroupCollection groups = oMatch.Groups;
                    // The generation group is parsed as a base-10 integer, so a value that is not
                    // a number throws FormatException.
                    int iGen = Convert.ToInt32( groups["generation"].Value, 10 );
                    string strDateTime = string.Format("{0} {1}", groups["date"], groups["time"]);

                    // Only the first line seen for a generation is kept; e.g. lines for
                    // generations 3, 1, 3 give keys 1 and 3, with generation 3 keeping the first
                    // line's date and time.
                    if (!rollbackList.ContainsKey(iGen))
                    {
                        rollbackList.Add(iGen, strDateTime);
                    }
                }
            }

            // SortedList keys iterate in ascending order, so the returned points run from the
            // lowest generation up.
            List<CRollbackPoint> newList = new List<CRollbackPoint>();
            foreach ( int iGen in rollbackList.Keys )
            {
                newList.Add( new CRollbackPoint( iGen, rollbackList[iGen] ) );
            }

            this.Logger.Trace_ExitFunction();
            return newList;
        }

        public void Rollback( int nGeneration, bool flgEraseHistory )
        {
            this.Logger.Trace_EnterFunction("gen={0},flg={1}", nGeneration, flgEraseHistory);

            // The history flag comes first in the argument; e.g. generation 5 with erase gives
            // "--erase-history --backend=<b> --rollback --generation=5 --traverse=forward
            // <dotted>".
            String strArg = String.Format(
                "{3}--backend={0} --rollback --generation={1} --traverse=forward {2}",
                RegistryAccess.GetBackend(), nGeneration, this.DottedScsiNotation,
                flgEraseHistory ? "--erase-history " : "--keep-history " );

            LtfsMessage ltfsObject = new LtfsMessage();
            LtfsTools ltfsTools = new LtfsTools();
            String strEventID = "";
            bool flgSuccess = ltfsTools.KickCheckExe(
                strArg,
                ref strEventID,
                this.DriveLetter);

            if (!flgSuccess)
            {
                // A failed rollback is reported to the LTFS process for this drive letter before
                // the exception is thrown.
                ltfsObject.ReportErrorToLtfsExe(this.DriveLetter);

                throw CLtfsDriveInterfaceException.Create( this, strEventID );
            }

            this.Logger.Trace_ExitFunction();
        }
        public string GetCheckArg()
        {
            this.Logger.Trace_EnterFunction();

            // "--deep " is added only when InconsistencyReason is exactly 1; e.g. with 1 the
            // result is "--backend=<b> --deep <dotted>", otherwise "--backend=<b> <dotted>".
            String strArg = String.Format(
                "--backend={0} {2}{1}",
                RegistryAccess.GetBackend(), this.DottedScsiNotation,
                this.InconsistencyReason == 1 ? "--deep " : "");

            this.Logger.Trace_ExitFunction("arg={0}", strArg);

            return strArg;
        }
        public List<string> Check(out ECheckStatus eCheckStatus, out string strCheckTimeStamp)
        {
            this.Logger.Trace_EnterFunction();

            // Check uses the same argument that GetCheckArg returns.
            String strArg = this.GetCheckArg();

            LtfsMessage ltfsObject = new LtfsMessage();
            LtfsTools ltfsTools = new LtfsTools();
            ArrayList outputs = new ArrayList();
            String strEventID = "";
            bool flgSuccess = ltfsTools.KickCheckExeGetList(
                strArg, ref outputs, ref strEventID,
                LtfsTools.CHECK_TYPE.CHECK_MEDIA,
                this.DriveLetter);

            if (!flgSuccess)
            {
                ltfsObject.ReportErrorToLtfsExe(this.DriveLetter);

                throw CLtfsDriveInterfaceException.Create( this, strEventID );
            }
            // The timestamp is the local date at the end of the check, with a four-digit year and
            // zero-padded month and day, so month 3 prints as "03".
            Misc.SYSTEMTIME systemTime = new Misc.SYSTEMTIME();
            Misc.GetLocalTime(ref systemTime);

            strCheckTimeStamp = string.Format("{0:0000}/{1:00}/{2:00}", systemTime.wYear, systemTime.wMonth, systemTime.wDay);
            // Status starts as Consistent and is changed only by a line containing "11223".
            eCheckStatus = ECheckStatus.Consistent;

            //--- Check command returns the check result as standard output.
            List<String> results = new List<String>();
            // Branches are tried in order with Contains, so a line holding both "11223" and
            // "16024" is only taken as the repair marker and is left out of the results.
            foreach (String strLine in outputs)
            {
                Logger.Trace_Debug("ltfsck:{0}", strLine);

                // Each kept line has a fixed-width prefix cut off: 28 characters for the three
                // labelled lines, 11 for all others; Substring throws on a line shorter than its
                // cut.
                if (strLine.Contains("11223"))
                {
                    // Since the repair was done, change the message on the check result.
                    eCheckStatus = ECheckStatus.Repaired;
                }
                else if (strLine.Contains("16024")) // Tape Serial　16024
                {
                    results.Add("Tape Serial Number :" + strLine.Substring(28));
                }
                else if (strLine.Contains("16025")) // Format UUID  16025
                {
                    results.Add("UUID               :" + strLine.Substring(28));
                }
                else if (strLine.Contains("16026")) // Format Time  16026
                {
                    results.Add("Format Time        :" + strLine.Substring(28));
                }
                else
                {
                    // delete LTFSINFO and timestamp.
                    results.Add(strLine.Substring(11));
                }
            }

            this.Logger.Trace_ExitFunction("chkstat={0},time={1}", eCheckStatus.ToString(), strCheckTimeStamp);

            return results;
        }

        /// <summary>
        /// Prepares a value for use inside double quotes on a command line: backslashes before a
        /// quote are doubled and the quote escaped, and trailing backslashes are doubled so the
        /// closing quote stays literal.
        /// </summary>
        private static string EscapeQuotedArg( string strValue )
        {
            // A run of backslashes followed by a quote becomes twice the backslashes plus \"; e.g.
            // a"b becomes a\"b and a\"b becomes a\\\"b.
            string strEscaped = Regex.Replace( strValue, "(\\\\*)\"", "$1$1\\\"" );
            // Trailing backslashes are doubled, e.g. ab\ becomes ab\\, so the added closing quote
            // is not escaped.
            return Regex.Replace( strEscaped, "(\\\\+)$", "$1$1" );
        }

        /// <summary>
        /// Builds the format tool's argument string; every part ends with a space, so the result
        /// carries a trailing space.
        /// </summary>
        public string GetFormatArg( CFormatOptions roFormatOptions )
        {
            this.Logger.Trace_EnterFunction("opt={0}", roFormatOptions.ToString());

            StringBuilder sbArg = new StringBuilder();
            sbArg.AppendFormat( "--device={0} ", this.DottedScsiNotation );
            sbArg.AppendFormat( "--backend={0} ", RegistryAccess.GetBackend() );
            // Serial, volume name and rules are added, quoted and escaped, only when non-empty;
            // e.g. a serial of AB alone adds --tape-serial="AB".
            if (0 < roFormatOptions.TapeSerialNumber.Length)
            {
                sbArg.AppendFormat( "--tape-serial=\"{0}\" ", EscapeQuotedArg( roFormatOptions.TapeSerialNumber ) );
            }
            if (0 < roFormatOptions.TapeVolumeName.Length)
            {
                sbArg.AppendFormat( "--volume-name=\"{0}\" ", EscapeQuotedArg( roFormatOptions.TapeVolumeName ) );
            }
            if (0 < roFormatOptions.Policy.Length)
            {
                sbArg.AppendFormat( "--rules=\"{0}\" ", EscapeQuotedArg( roFormatOptions.Policy ) );
            }
            if (roFormatOptions.PreventPolicyUpdate)
            {
                sbArg.Append( "--no-override " );
            }
            if (roFormatOptions.DisableCompression)
            {
                sbArg.Append( "--no-compression " );
            }
            // An empty BlockSize falls back to DefaultBlockSize, and the size is passed on only
            // when the parsed value is above zero.
            string strBlockSize = (0 < roFormatOptions.BlockSize.Length) ?
                roFormatOptions.BlockSize : roFormatOptions.DefaultBlockSize;
            long nBlockSize = CMisc.ParsePrefixMultiplier( strBlockSize );
            if (0 < nBlockSize)
            {
                sbArg.AppendFormat( "--blocksize={0} ", nBlockSize );
            }

            string strArg = sbArg.ToString();
            this.Logger.Trace_ExitFunction("arg={0}", strArg);

            return strArg;
        }

        public List<string> Format(CFormatOptions roFormatOptions)
        {
            this.Logger.Trace_EnterFunction("opt={0}", roFormatOptions.ToString());

            String strArg = this.GetFormatArg( roFormatOptions );

            LtfsMessage ltfsObject = new LtfsMessage();
            LtfsTools ltfsTools = new LtfsTools();
            ArrayList alOutputs = new ArrayList();
            String strEventID = "";
            // Runs the format tool with the built argument; its output lines come back in
            // alOutputs.
            bool flgSuccess = ltfsTools.KickFormatExe(
                strArg, ref alOutputs, ref strEventID,
                this.DriveLetter);

            if ( ! flgSuccess )
            {
                // After a failed format the error is reported and a remount of the medium is
                // requested before the exception is thrown.
                ltfsObject.ReportErrorToLtfsExe(this.DriveLetter);
                ltfsObject.MountMedia(this.DriveLetter, ref strEventID);

                throw CLtfsDriveInterfaceException.Create( this, strEventID );
            }

            // Each output line is traced and copied unchanged, in order, into the returned list.
            List<String> outputLines = new List<String>();
            foreach ( String startLog in alOutputs )
            {
                Logger.Trace_Debug("mkltfs:{0}", startLog);
                outputLines.Add( startLog );
            }

            this.Logger.Trace_ExitFunction();
            return outputLines;
        }

        public string GetUnformatArg( CUnformatOptions roUnformatOptions )
        {
            this.Logger.Trace_EnterFunction("opt={0}", roUnformatOptions.ToString());

            StringBuilder sbArg = new StringBuilder();
            sbArg.AppendFormat( "--device={0} ", this.DottedScsiNotation );
            sbArg.AppendFormat( "--backend={0} ", RegistryAccess.GetBackend() );
            // --wipe is always present; the long variant is added only when LongErase is set.
            sbArg.AppendFormat( "--wipe " );
            if (roUnformatOptions.LongErase)
            {
                sbArg.Append( "--long-wipe " );
            }

            string strArg = sbArg.ToString();
            this.Logger.Trace_ExitFunction("arg={0}", strArg);

            return strArg;
        }

        /// <summary>
        /// Is execute Unformat.
        /// Log of unformat will be delivered as return value.
        /// </summary>
        /// <param name="roUnformatOptions">Unformat request information.</param>
        public List<string> Unformat( CUnformatOptions roUnformatOptions )
        {
            this.Logger.Trace_EnterFunction("opt={0}", roUnformatOptions.ToString());

            String strArg = this.GetUnformatArg( roUnformatOptions );

            LtfsMessage ltfsObject = new LtfsMessage();
            LtfsTools ltfsTools = new LtfsTools();
            ArrayList alOutputs = new ArrayList();
            String strEventID = "";
            // Unformat goes through the same format-tool runner as Format, with the wipe
            // arguments, and fails the same way: report, remount request, then throw.
            bool flgSuccess = ltfsTools.KickFormatExe(
                strArg, ref alOutputs, ref strEventID,
                this.DriveLetter );

            if ( ! flgSuccess )
            {
                ltfsObject.ReportErrorToLtfsExe(this.DriveLetter);
                ltfsObject.MountMedia(this.DriveLetter, ref strEventID);

                throw CLtfsDriveInterfaceException.Create( this, strEventID );
            }

            List<String> outputLines = new List<String>();
            foreach ( String startLog in alOutputs )
            {
                Logger.Trace_Debug("mkltfs:{0}", startLog);
                outputLines.Add( startLog );
            }

            this.Logger.Trace_ExitFunction();

            return outputLines;
        }
#endregion        Operation
    }
}
