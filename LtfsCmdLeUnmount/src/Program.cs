/*
 * Command-line tool that unmounts one drive. Main runs the command and exits the process with the
 * status that Run returns. ExecuteCmd subscribes OnProgress before it calls LeUnmount with the
 * drive letter field, so status messages that arrive while the request runs are printed to the
 * console.
 */
using System;
using System.IO;
using LtfsCmdLib;
using LtfsApi10;
using LtfsMgmtRes.Properties;
using LtfsMgmtLib.Requests;

namespace LtfsCmdLeUnmount
{
    class Program
    {
        static void Main(string[] args)
        {
            CLeUnmountCmd cmd = new CLeUnmountCmd();
            int exitCode = cmd.Run(args);
            Environment.Exit(exitCode);
        }
    }

    /// LtfsUnmount command class
    public class CLeUnmountCmd : CLtfsLeCmd
    {
        public override System.Collections.Generic.IEnumerable<string> HelpText
        {
            get
            {
                string[] helpMessages = new string[]
                {
                    GetHelpLine(StringResources.cmdLeUnmount_Help_Summary),
                    GetHelpLine(StringResources.cmdLeUnmount_Help_Syntax, CmdName),
                    GetHelpLine(StringResources.cmdLeUnmount_Help_Description),
                };
                return helpMessages;
            }
        }

        public override void SetupArgParser()
        {
            // The parser is given only the drive-letter handler.
            ArgParser.SetArgHandler("", HandleArg_DriveLetterOnly);
        }

        protected override int ExecuteCmd()
        {
            int status = 0;
            // Subscribed before LeUnmount starts, so no progress from the request is missed.
            this.ProgressEventListner += OnProgress;
            status = LeUnmount(m_strDriveLetter);
            return status;
        }

        public void OnProgress(object roSender, CProgressEventArgs roEventArgs)
        {
            this.Logger.Trace_EnterFunction();
            string[] statusMessages = null;
            var eMgmtProgressCode = roEventArgs.MgmtProgress.Progress;
            // Only STATUS_MESSAGE progress is printed. Other progress codes and a null message
            // array print nothing.
            switch (eMgmtProgressCode)
            {
                case CMgmtRequest.EProgress.STATUS_MESSAGE:
                    statusMessages = roEventArgs.MgmtProgress.StatusMessage;
                    if (ReferenceEquals(statusMessages, null) == false)
                    {
                        foreach (var eachMessage in statusMessages)
                        {
                            string normalMessage;
                            // IsErrorStatusMessage also gives back the text to print. Lines it
                            // flags as errors go to standard error, and all others go to standard
                            // output.
                            TextWriter wtr = CMgmtRequest.IsErrorStatusMessage(eachMessage, out normalMessage)
                                ? Console.Error : Console.Out;
                            wtr.WriteLine(normalMessage);
                        }
                    }
                    break;
            }
            this.Logger.Trace_ExitFunction();
        }
    }
}
