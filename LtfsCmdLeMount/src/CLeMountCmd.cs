using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using LtfsCmdLib;
using LtfsApi10;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Requests;
using LtfsMgmtRes.Properties;
using LtfsMgmtLib.Properties;

namespace LtfsCmdLeMount
{
    //-----------------------------------------------------------------------
    //  NAME:  CLeMountCmd
    //
    /// <summary>
    /// collection of handling the local system mount execution requests
    ///</summary>
    //-----------------------------------------------------------------------
    public class CLeMountCmd : CLtfsLeCmd
    {
        //-----------------------------------------------------------------------
        //  MEMBER:  Constructor
        //
        /// <summary>
        /// constructor
        ///</summary>
        //---------------------------------------------------------------
        ///
        public CLeMountCmd()
            : base()
        {
        }

        //-----------------------------------------------------------------------
        //  町 Property
        //-----------------------------------------------------------------------

        /// <summary>
        /// the help text of the command
        /// </summary>
        public override IEnumerable<string> HelpText // virtual property
        {
            get
            {
                string[] astrHelpText = {
                    "",
                };

                return (astrHelpText);
            }
        }

        /// <summary>
        /// (@Implement) the property to indicate driver address is required
        /// </summary>
        /// <returns></returns>
        public override bool IsDriveAddressRequired // virtual property
        {
            get {
                return (true);
            }
        }

        /// <summary>
        /// (@Implement) the property to indicate the driver letter name is required
        /// </summary>
        /// <returns></returns>
        public override bool IsDriveLetterRequired // virtual property
        {
            get {
                return (true);
            }
        }

        //-----------------------------------------------------------------------
        //  町 Variables
        //-----------------------------------------------------------------------
        private int m_nOutputCount           = 0;
        private bool m_isRequestingHelp      = false;
        private bool m_flgWriteOutput        = false;
        private bool m_flgGetDefaultDevByHelp= false;
        private bool m_isLeExeHelpOptInArgs  = false;

        //-----------------------------------------------------------------------
        //  町 Methods
        //-----------------------------------------------------------------------

        /// <summary>
        /// Handle the input arguments
        /// </summary>
        /// <returns>status on argument handling</returns>
        // Parameter check
        public override bool HandleArgs()
        {
            Dictionary<string, object> dicParams = new Dictionary<string, object>
            {
                { InternalResources.REGVAL_LtfsLeExeHelpOpt, "-h" },
                { InternalResources.REGVAL_LtfsLeExeAdvancedHelpOpt, "-a" },
            };
            Dictionary<string, object> dicRegs = CMisc.GetRegistryValues(dicParams, InternalResources.REGKEY_LTFS_Main);

            string strHelpOpt = (string)dicRegs[InternalResources.REGVAL_LtfsLeExeHelpOpt];
            string strAdvHelpOpt= (string)dicRegs[InternalResources.REGVAL_LtfsLeExeAdvancedHelpOpt];
            
            string strLastArg = base.ArgParser.RawArgs.LastOrDefault();
            string strDfDevList = null;
            for(int i=0; i<base.ArgParser.RawArgs.Count(); i++){
                string strArg = base.ArgParser.RawArgs.ElementAt(i);
                if (strArg.Equals(strHelpOpt) || strArg.Equals(strAdvHelpOpt))
                {
                    m_isLeExeHelpOptInArgs = true;
                }
                if ( i >= 1 ) {
                    string strPrevArg = base.ArgParser.RawArgs.ElementAt(i-1);
                    if ( strPrevArg.Equals("-o") ){
                        if (strArg.Equals("device_list")){
                            m_isLeExeHelpOptInArgs = true;
                        } else {
                            Regex rg = new Regex( @"^\s*changer_devname\s*=\s*(?<dev>[\w\.]+)\s*$" );
                            Match mt = rg.Match(strArg);
                            if ( mt.Success ) {
                                GroupCollection grp = mt.Groups;      
                                strDfDevList = grp["dev"].Value;
                            }
                        }
                    }
                }
            }

            int nErrCount = 0;

            // -- Drive letter checking --
            if ( string.IsNullOrEmpty(strLastArg) ){
                string strErrMsg = string.Format(MessageResources.LTFS60238E, "''");
                this.ArgErrMsgs.Add(strErrMsg);
                nErrCount++;
            } else if ( ! Regex.IsMatch( strLastArg, @"^[A-Z]$", RegexOptions.IgnoreCase ) ){
                string strErrMsg = string.Format(MessageResources.LTFS60238E, strLastArg);
                this.ArgErrMsgs.Add(strErrMsg);
                nErrCount++;
            } else {
                m_strDriveLetter = strLastArg.ToUpper();

                if ( string.IsNullOrEmpty(strDfDevList) ){
                    string strErrMsg = string.Format(MessageResources.LTFS60239E, "''");
                    this.ArgErrMsgs.Add(strErrMsg);
                    nErrCount++;
                } else if ( !Regex.IsMatch( strDfDevList, @"^\d+\.\d+\.\d+\.\d+$" ) ){
                    this.ArgErrMsgs.Add( string.Format(MessageResources.LTFS60239E, strDfDevList) );
                    nErrCount++;
                } else {
                    m_strDriveAddress = strDfDevList;
                }
            }

            return (true);
        }

        /// <summary>
        /// Handle the LTFSCmdLeMountA specific option
        /// </summary>
        /// <param name="strOpt">option to handle</param>
        /// <param name="astrVal">value to handle</param>
        /// <returns>true if the option is handled valid</returns>
        public bool HandleArg_AcceptAll(string strOpt, IEnumerable<string> astrVal)
        {
            // Parameter check, accept everything.
            return true;
        }

        //-----------------------------------------------------------------------
        //  町 Exposed class methods
        //-----------------------------------------------------------------------

        /// <summary>
        /// (@Override) Setup the argument parser
        /// </summary>
        // Parameter check
        public override void SetupArgParser()
        {
            base.ArgParser.DefaultArgHandler = HandleArg_AcceptAll;
        }

        /// <summary>
        /// (@Override) Write the exception message to the error console
        /// </summary>
        /// <param name="roExc">exception to write to console</param>
        // Exception handling
        public override void WriteException(Exception roExc)
        {
            if (! m_isRequestingHelp || m_nOutputCount < 1) {
                Console.Error.WriteLine(roExc.Message);
            }
        }

        /// <summary>
        /// (@Override) Execute the execution request
        /// </summary>
        /// <returns>status code</returns>
        protected override int ExecuteCmd()
        {
            int nStatus = 0; // Return code

            base.ProgressEventListner += OnProgress;

            //    Use Cases:
            //       A0. caller have not ask for console output, but service provides device list output. report the device
            //       A:  caller have not ask for console output, but LE_MountHelp
            if (!m_isLeExeHelpOptInArgs && !string.IsNullOrEmpty(m_strDriveLetter) && string.IsNullOrEmpty(m_strDriveAddress)){
                m_flgWriteOutput=false; // don't write output inside of callback function
                m_flgGetDefaultDevByHelp=true; // obtain a default device
                string[] astrOpts={}; // force -h
                m_isRequestingHelp=true; // force output when exception
                m_nOutputCount=0; // reset output count for LeMountHelp
                nStatus = base.LeMountHelp(astrOpts); // do the fore-help
            }
            string[] astrArgs = base.ArgParser.RawArgs.ToArray();


            //    Use Cases:
            //       0. show device list
            if (m_isLeExeHelpOptInArgs || string.IsNullOrEmpty(m_strDriveLetter) || string.IsNullOrEmpty(m_strDriveAddress))
            {
                if (!m_isLeExeHelpOptInArgs) {
                    ArgErrMsgs.ForEach(Console.Error.WriteLine); // why there is nothing to mount
                }
                m_flgWriteOutput=true; // write output inside of callback function
                m_flgGetDefaultDevByHelp=false; // not perform get a default device
                m_isRequestingHelp=true; // force output when exception
                m_nOutputCount=0; // reset output count for LeMountHelp
                nStatus = base.LeMountHelp(astrArgs);
            }
            //    Use Cases:
            //       A1. caller have not ask for console output, but service provides device list output, try to perform mounting
            //       A2. caller have not ask for console output, but service cannot provides any output, try to perform mounting
            //       A3. caller have not ask for console output, but service not complains with output
            //       B.  caller ask for console output, but service cannot provides any output
            //       C.  caller ask for console output, but service provides console output
            else {
                m_flgWriteOutput=true; // write output inside of callback function
                m_flgGetDefaultDevByHelp=false; // not perform get a default device
                m_isRequestingHelp=false; // force no output when exception
                m_nOutputCount=0; // reset output count for LeMountHelp
                nStatus = base.LeMount(m_strDriveLetter, m_strDriveAddress, astrArgs);
            }            

            return (nStatus);
        }

        /// <summary>
        /// callback function to capture the progress from lower layer Event Generator
        /// </summary>
        /// <param name="roSender">the reference to the Data Forwrder</param>
        /// <param name="roEventArgs">Event Arguments. Actually it is a CProgressEventArgs instance</param>
        public void OnProgress(object roSender, CProgressEventArgs roEventArgs)
        {
            this.Logger.Trace_EnterFunction();

            CMgmtRequest.EProgress eProgress = roEventArgs.MgmtProgress.Progress;

            switch (eProgress)
            {
                case CMgmtRequest.EProgress.STATUS_MESSAGE:
                    string[] astrStatMessages = roEventArgs.MgmtProgress.StatusMessage;
                    if (! ReferenceEquals(astrStatMessages, null)) {
                        foreach(string strLine in astrStatMessages) {
                            string strReport;
                            TextWriter raTextWriter = (CMgmtRequest.IsErrorStatusMessage (strLine, out strReport)) ? Console.Error : Console.Out;

                            m_nOutputCount++;

                            if (m_flgGetDefaultDevByHelp) {
                                Regex rg = new Regex( @"changer_devname.+default[\s:]*(?<defdev>[\w\.]+)" );
                                Match mt = rg.Match(strReport);
                                if ( mt.Success ) {
                                    GroupCollection grp = mt.Groups;      
                                    m_strDriveAddress = grp["defdev"].Value;
                                }
                            } 

                            if (m_flgWriteOutput) {
                                raTextWriter.WriteLine(strReport);
                            }
                        } // Iterate for every messages ...
                    } // skip, if no message acquired ...

                    break;
            }

            this.Logger.Trace_ExitFunction();
        }
    } // class CLeMountCmd
}
