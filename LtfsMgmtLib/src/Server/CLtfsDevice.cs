/*
 * Server-side LTFS drive that ties the device info to a running LTFS process. Subclasses supply
 * the executable name and the start, stop and media-refresh steps. ApplyDriveLetterAssignment does
 * nothing when the letter is unchanged. Otherwise it stops the process for the old letter, then
 * either attaches to a running process whose command line ends with the new letter, found through
 * a WMI query, or starts a new one. The attached process ID and the append-only flag are kept in
 * the value set next to the base entries, and the stdout and stderr receiving states are held for
 * subclasses to use.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Collections.Generic;
using LtfsMgmtLib.Base;

namespace LtfsMgmtLib.Server
{
    public abstract class CLtfsDevice : CLtfsDeviceInfo, IBase, ILogging
    {
        protected ILogger   m_roLogger = new CMgmtServerLogger();
        protected COutputReceivingState m_roStdoutReceivingState = null;
        protected COutputReceivingState m_roStderrReceivingState = null;

        #region -- Declarations --

        /// <summary>
        /// Hides the base field of the same name. This class's GetClassKeySet refers to this set,
        /// adding two keys on top of everything the base classes declare.
        /// </summary>
        protected static readonly Dictionary<string, string> sm_roClassUniqKeySet = new Dictionary<string,string>()
                                    { 
                                        { EKN.WasAppendOnly.ToString(),typeof(Boolean).AssemblyQualifiedName },
                                        { EKN.LtfsExePID.ToString(),typeof(Int32).AssemblyQualifiedName }
                                    };

        /// <summary>
        /// Separate from the base class's private key enum; only these two names are added to the
        /// key set.
        /// </summary>
        private enum EKN    //keyname
        {
            WasAppendOnly,
            LtfsExePID
        }

        #endregion -- Declarations --


        #region -- Abstracts --
        public abstract string  LtfsExeName { get; }
        protected abstract void StartLtfsProcess( string strDriveLetter, string[] astrOptionalArgs, COutputReceivingState roStdoutReceivingState = null, COutputReceivingState roStderrReceivingState = null );
        protected abstract void StopLtfsProcess( COutputReceivingState roStdoutReceivingState = null, COutputReceivingState roStderrReceivingState = null );
        public abstract void RefreshMediaState();
        #endregion -- Abstracts --


        #region -- Constructors --
        public CLtfsDevice()
        { }

        protected CLtfsDevice( CPropertySet roSrc ) : base( roSrc )
        { }

        protected CLtfsDevice( CScsiDeviceInfo roSrc ) : base( roSrc )
        { }
        #endregion -- Constructors --

        public ILogger Logger
        {
            get { return m_roLogger; }
            set { m_roLogger = value; }
        }
        
        /// <summary>
        /// Reads 0 when no process has been attached or started.
        /// </summary>
        public int LtfsExePID { protected set { m_roValueSet[EKN.LtfsExePID.ToString()] = value; } get { return GetIntValue( EKN.LtfsExePID.ToString(), 0 ); } }
        public bool WasAppendOnly { protected set { m_roValueSet[EKN.WasAppendOnly.ToString()] = value; } get { return GetBoolValue( EKN.WasAppendOnly.ToString(), false ); } }

        #region -- Data --

        internal COutputReceivingState StdoutState { get { return m_roStdoutReceivingState; } set { m_roStdoutReceivingState = value; } }
        internal COutputReceivingState StderrState { get { return m_roStderrReceivingState; } set { m_roStderrReceivingState = value; } }
        #endregion


        #region -- Methods --
        #region -- Override --
        /// <summary>
        /// The skip count is raised by one so this wrapper's own frame is also skipped.
        /// </summary>
        public virtual void HandleException( Exception roExc, int nSkipStackFrame = 0 )
        {
            CBase.HandleException( Logger, roExc, nSkipStackFrame+1 );
        }
        /// <summary>
        /// Hides the base method. Because this class is abstract, it builds a CLtfsDeviceInfo, so
        /// the table returned is that class's key table.
        /// </summary>
        public static Dictionary<string, string> GetKeySetTable()
        {
            var roInfo = new CLtfsDeviceInfo();
            return roInfo.KeySetTable;
        }
        #endregion

        protected override Dictionary<String, string> GetClassKeySet()
        {
            Dictionary<String, String> roClassKeySet = base.GetClassKeySet();

            return( CPropertySet.AddKeySet( roClassKeySet, sm_roClassUniqKeySet ) );
        }


        /// <summary>
        /// The base version does nothing and returns 0.
        /// </summary>
        public virtual int  RefreshInquiryData()
        {
            return 0;
        }

        /// <summary>
        /// GetProcessById throws if no process has that ID, and that or any later exception is
        /// caught, logged at trace level and turned into false. The letter and PID are set before
        /// the registry save. If DeviceIndexPlusOne is 0, the save gets index -1 and throws, so the
        /// method returns false with the new letter and PID already set.
        /// </summary>
        protected virtual bool AttachLtfsProcess( string strDriveLetter, int nPID )
        {
            Logger.Trace_EnterFunction( "drv={0},pid={1}", strDriveLetter, nPID );

            bool flgResult = false;
            try
            {
                Process oProcess = Process.GetProcessById( nPID );
                DriveLetter = strDriveLetter;
                LtfsExePID = nPID;
                SaveToRegistry( DeviceIndexPlusOne - 1 );
                // Sends a special-level log report whose text is the drive letter followed
                // directly by the PID.
                AncientCode.PanelCommon.LogReport.SendLog( 60151, string.Format( "{0}{1}", DriveLetter, LtfsExePID ), AncientCode.PanelCommon.LogReport.ltfs_log_levels.Special, true );
                flgResult = true;
            }
            catch( Exception exc )
            {
                Logger.Trace_Debug( exc.Message );
            }

            Logger.Trace_ExitFunction( "rc={0}", flgResult );
            return( flgResult );
        }

        /// <summary>
        /// When the letter is unchanged, nothing happens. The old process is stopped before a new
        /// letter is handled, and an empty new letter only stops it. Attaching is tried first, with
        /// a fresh start as the fallback when no process is found or attaching fails. For example,
        /// moving from "E" to "F" stops the E process, then looks for a process whose command line
        /// ends in "F".
        /// </summary>
        public virtual void ApplyDriveLetterAssignment( string strNewDriveLetter, string[] astrOptionalArgs = null, COutputReceivingState roStdoutReceivingState = null, COutputReceivingState roStderrReceivingState = null )
        {
            Logger.Trace_EnterFunction( "drv={0}", strNewDriveLetter );
            if( !DriveLetter.Equals( strNewDriveLetter ) )
            {
                if( IsDriveLetterAssigned )
                {
                    string strOldDriveLetter = DriveLetter;
                    StopLtfsProcess( roStdoutReceivingState, roStderrReceivingState );
                    Logger.LogMessage( LtfsMgmtRes.Properties.MessageResources.LTFS60046I, string.Format( "serial={0} letter={1}", DriveSerial, strOldDriveLetter ) );
                }

                if( 0 < strNewDriveLetter.Length )
                {
                    int nLtfsExePID;
                    if( FindLtfsProcess( strNewDriveLetter, out nLtfsExePID ) )
                    {
                        if( !AttachLtfsProcess( strNewDriveLetter, nLtfsExePID ) )
                        {
                            StartLtfsProcess( strNewDriveLetter, astrOptionalArgs, roStdoutReceivingState, roStderrReceivingState );
                        }
                    }
                    else
                    {
                        StartLtfsProcess( strNewDriveLetter, astrOptionalArgs, roStdoutReceivingState, roStderrReceivingState );
                    }
                    Logger.LogMessage( LtfsMgmtRes.Properties.MessageResources.LTFS60044I, string.Format( "serial={0} letter={1}", DriveSerial, DriveLetter ) );
                }
            }
            Logger.Trace_ExitFunction();
        }

        /// <summary>
        /// Returns the PID of the first running process with the executable's file name whose last
        /// space-separated command-line token equals the letter, ignoring case. Returns false with
        /// PID 0 when there is no match.
        /// </summary>
        public virtual bool FindLtfsProcess( string strDriveLetter, out int nLtfsExePID )
        {
            Logger.Trace_EnterFunction( "drv={0}", strDriveLetter );

            bool flgResult = false;
            nLtfsExePID = 0;

            string exeName  = LtfsExeName;
            // Win32_Process names carry no directory, so only the part after the last backslash is
            // kept; for example "dir\\prog.exe" becomes "prog.exe".
            int nPostion = exeName.LastIndexOf( '\\' );
            if( 0 < nPostion )
            {
                exeName     = exeName.Substring(nPostion+1);
            }
            
            ManagementObjectSearcher searcher = new ManagementObjectSearcher();
            // Backslashes and single quotes are escaped so the name can sit inside a quoted WQL
            // string.
            searcher.Query.QueryString = string.Format( "SELECT * FROM Win32_Process WHERE Name='{0}'", exeName.Replace( "\\", "\\\\" ).Replace( "'", "\\'" ) );
            ManagementObjectCollection oProcesses = searcher.Get();
            foreach( ManagementObject oProcess in oProcesses )
            {
                string strProcName = oProcess.GetPropertyValue("Name").ToString();
                int nPID           = Int32.Parse(oProcess.GetPropertyValue("ProcessId").ToString());
                Object objCmdLine = oProcess.GetPropertyValue("CommandLine");
                // A process whose command line cannot be read gives "", which never matches.
                string strCmdLine  = Object.ReferenceEquals(objCmdLine, null) ? "" : objCmdLine.ToString();
                strCmdLine         = strCmdLine.Trim();
                nPostion           = strCmdLine.LastIndexOf(' ');
                // The token must follow a space after position 0, so a command line with no
                // arguments never matches.
                if (0 < nPostion && strCmdLine.Substring(nPostion + 1).Equals(strDriveLetter, StringComparison.OrdinalIgnoreCase))
                {
                    flgResult = true;
                    nLtfsExePID = nPID;
                    break;
                }
            }

            Logger.Trace_ExitFunction( "found={0},pid={1}", flgResult, nLtfsExePID );
            return( flgResult );
        }
        #endregion // -- Methods --

    }
}
