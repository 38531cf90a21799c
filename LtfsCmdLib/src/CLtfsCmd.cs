using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LtfsApi10;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtRes.Properties;

namespace LtfsCmdLib
{
    /// <summary>
    /// Base of the command programs: parses the command line into the drive letter, the drive
    /// address and the command's own options, prints the help or the syntax errors, and runs the
    /// command through the API between Initialize and Terminate. Every error the API meets is
    /// printed; the exit code is the API's return code.
    /// </summary>
    public abstract class CLtfsCmd : CLtfsObject
    {
        protected string m_strDriveLetter = "";
        protected string m_strDriveAddress = "";
        private bool m_flgHelpRequested = false;

        /// <summary>The command line parser; SetupArgParser registers the handlers.</summary>
        public CArgParser ArgParser { get; } = new CArgParser();

        /// <summary>Messages of the arguments that are not valid.</summary>
        public List<string> ArgErrMsgs { get; } = new List<string>();

        /// <summary>Name of the command program.</summary>
        public string CmdName
        {
            get { return Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]); }
        }

        public virtual bool IsDriveLetterRequired { get { return true; } }
        public virtual bool IsDriveAddressRequired { get { return false; } }

        /// <summary>The lines "-h" prints.</summary>
        public abstract IEnumerable<string> HelpText { get; }

        public abstract void SetupArgParser();

        protected abstract int ExecuteCmd();

        /// <summary>
        /// Runs the command: parse, then help or syntax errors, else Initialize, ExecuteCmd and
        /// Terminate. Returns the exit code.
        /// </summary>
        public int Run(string[] astrArgs)
        {
            int nRc;
            try
            {
                SetupArgParser();
                ArgParser.RawArgs = astrArgs;
                if (!HandleArgs())
                {
                    foreach (string strMsg in ArgErrMsgs)
                    {
                        Console.Error.WriteLine(strMsg);
                    }
                    throw CCmdSyntaxException.Create();
                }
                if (m_flgHelpRequested)
                {
                    foreach (string strLine in HelpText)
                    {
                        Console.WriteLine(strLine);
                    }
                    return 0;
                }
                nRc = Initialize();
                if (nRc == 0)
                {
                    try
                    {
                        nRc = ExecuteCmd();
                    }
                    finally
                    {
                        Terminate();
                    }
                }
            }
            catch (Exception exc)
            {
                HandleException(exc);
                nRc = LastError;
            }
            return nRc;
        }

        /// <summary>
        /// Parses the arguments through the handlers and checks that the required drive letter
        /// and address were given. False on a syntax error, whose messages are in ArgErrMsgs.
        /// </summary>
        public virtual bool HandleArgs()
        {
            if (ArgParser.RawArgs.Contains("-h"))
            {
                m_flgHelpRequested = true;
                return true;
            }
            ArgParser.Parse(HandleArg_Unknown);
            if (IsDriveLetterRequired && string.IsNullOrEmpty(m_strDriveLetter) && (ArgErrMsgs.Count == 0))
            {
                ArgErrMsgs.Add(string.Format(MessageResources.LTFS60238E, "''"));
            }
            if (IsDriveAddressRequired && string.IsNullOrEmpty(m_strDriveAddress) && (ArgErrMsgs.Count == 0))
            {
                ArgErrMsgs.Add(string.Format(MessageResources.LTFS60239E, "''"));
            }
            return (ArgErrMsgs.Count == 0);
        }

        /// <summary>Records the error as the API does and prints it.</summary>
        public override void HandleException(Exception roExc, int nSkipStackFrame = 0)
        {
            base.HandleException(roExc, nSkipStackFrame + 1);
            WriteException(roExc);
        }

        public virtual void WriteException(Exception roExc)
        {
            Console.Error.WriteLine(roExc.Message);
        }

        /// <summary>A help line: the resource text with its placeholders filled.</summary>
        public string GetHelpLine(string strFormat, params object[] aoArgs)
        {
            return string.Format(strFormat, aoArgs);
        }

        /// <summary>The argument as it was written, for messages.</summary>
        public string MakeArg(string strOpt, IEnumerable<string> astrVal)
        {
            string strArg = (strOpt.Length == 0) ? "" : "-" + strOpt;
            return strArg + " " + string.Join(" ", astrVal);
        }

        public bool HandleArg_OptNoVal(string strOpt, IEnumerable<string> astrVal)
        {
            return AcceptCount(strOpt, astrVal, 0);
        }

        public bool HandleArg_NoArg(string strOpt, IEnumerable<string> astrVal)
        {
            return AcceptCount(strOpt, astrVal, 0);
        }

        public bool HandleArg_DriveLetterOnly(string strOpt, IEnumerable<string> astrVal)
        {
            return AcceptCount(strOpt, astrVal, 1) && SetDriveLetter(astrVal.ElementAt(0));
        }

        public bool HandleArg_DriveLetterAndDriveAddress(string strOpt, IEnumerable<string> astrVal)
        {
            bool flgValid = AcceptCount(strOpt, astrVal, 2) && SetDriveLetter(astrVal.ElementAt(0));
            if (flgValid && (1 < astrVal.Count()))
            {
                flgValid = SetDriveAddress(astrVal.ElementAt(1));
            }
            return flgValid;
        }

        private bool HandleArg_Unknown(string strOpt, IEnumerable<string> astrVal)
        {
            ArgErrMsgs.Add(string.Format(MessageResources.LTFS60240E, MakeArg(strOpt, astrVal).Trim()));
            return false;
        }

        /// <summary>Accepts at most nMax values; the words beyond are invalid arguments.</summary>
        private bool AcceptCount(string strOpt, IEnumerable<string> astrVal, int nMax)
        {
            if (astrVal.Count() <= nMax)
            {
                return true;
            }
            string strExtra = (nMax == 0) ? MakeArg(strOpt, astrVal) : string.Join(" ", astrVal.Skip(nMax));
            ArgErrMsgs.Add(string.Format(MessageResources.LTFS60240E, strExtra.Trim()));
            return false;
        }

        private bool SetDriveLetter(string strArg)
        {
            if (!Regex.IsMatch(strArg, @"^[A-Z]$", RegexOptions.IgnoreCase))
            {
                ArgErrMsgs.Add(string.Format(MessageResources.LTFS60238E, strArg));
                return false;
            }
            m_strDriveLetter = strArg.ToUpper();
            return true;
        }

        private bool SetDriveAddress(string strArg)
        {
            if (!Regex.IsMatch(strArg, @"^\d+\.\d+\.\d+\.\d+$"))
            {
                ArgErrMsgs.Add(string.Format(MessageResources.LTFS60239E, strArg));
                return false;
            }
            m_strDriveAddress = strArg;
            return true;
        }
    }
}
