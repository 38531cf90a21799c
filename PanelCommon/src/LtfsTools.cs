/*
 * Runs the external format and check programs whose paths come from the registry, waits for each
 * to finish, and turns the exit code and chosen output lines into a bool result, a message and,
 * for some calls, a list of strings. Each Kick method builds its arguments from SetLogLevel plus
 * the caller's option, logs start and end with the drive letter and process id, and closes the
 * process in finally. For the list calls, a handler attached before Start filters output lines
 * into FormatList or CheckList, and the caller's list gets them only after a zero exit code.
 */
using System;
using System.Collections;
using System.Diagnostics;

namespace PanelCommon
{
    public class LtfsTools
    {
        /// <summary>
        /// Chooses which output filter KickCheckExeGetList attaches to the check program.
        /// </summary>
        public enum CHECK_TYPE
        {
            ROLLBACK_LIST = 0,
            CHECK_MEDIA
        }

        /// <summary>
        /// Exit codes of the check program that get their own messages; any other nonzero code
        /// falls back to the generic check error text.
        /// </summary>
        private const int UNCORRECTED = 4;
        private const int OPERATIONAL_ERROR = 8;

        /// <summary>
        /// Replaced at the start of each list call and filled by the output handler while the
        /// program runs.
        /// </summary>
        private ArrayList FormatList;
        private ArrayList CheckList;
        /// <summary>
        /// Tracks, between output lines, whether the rollback filter is inside the listed block;
        /// reset to false before each run.
        /// </summary>
        private bool bRetrieving;

        //=========================================================
        // Function Name	: KickFormatExe
        // Parameter	: string option, ref ArrayList list, ref string message, string drive_letter
        // Return Value	: bool
        // Description	: Kick Format exe and get the list of barcodes
        //=========================================================
        public bool KickFormatExe(string option, ref ArrayList list, ref string message, string drive_letter)
        {
            // Created outside the try so the finally block can close it on every return path,
            // including the early returns before Start.
            Process process = new Process();
            try
            {
                string FormatPath = RegistryAccess.GetFormatExe();
                // An empty path fails the call before anything is started; the message is
                // formatted with that empty path.
                if (FormatPath == "")
                {
                    message = string.Format(Properties.Resources.LtfsTools_KickFormatExe_1, FormatPath);
                    LogReport.Send(60130, message);
                    return false;
                }
                FormatList = new ArrayList();
                // UseShellExecute must be false for standard output to be redirected;
                // CreateNoWindow keeps the console hidden.
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.FileName = FormatPath;
                // SetLogLevel ends with a space, so level 2 with option "X:" gives the arguments
                // "--quiet X:".
                process.StartInfo.Arguments = String.Format("{0}{1}", SetLogLevel(), option);
                LogReport.Send(60102, String.Format(Properties.Resources.LtfsTools_Kick, FormatPath, process.StartInfo.Arguments));
                // The handler is attached before reading begins so no output line is missed.
                process.OutputDataReceived += new DataReceivedEventHandler(EventHandler_OutputDataReceived_FormatMedia);

                if (process.Start() == false)
                {
                    message = Properties.Resources.LtfsTools_NullReturn;
                    LogReport.Send(60130, message);
                    return false;
                }
                // for format log
                LogReport.Send(60151, drive_letter, process.Id.ToString());

                // Starts asynchronous reading; each output line raises OutputDataReceived on
                // another thread.
                process.BeginOutputReadLine();

                // WaitForExit with no timeout also waits for redirected output to reach its end,
                // so FormatList is complete before it is copied below.
                process.WaitForExit();
                // for format log
                LogReport.Send(60152, drive_letter, process.Id.ToString());

                int exit = process.ExitCode;

                // On a nonzero exit the collected barcodes are dropped and the caller's list is
                // left untouched.
                if (exit != 0)
                {
                    message = String.Format(Properties.Resources.LtfsTools_FormatError,exit.ToString()); 
                    LogReport.Send(60130, message);
                    return false;
                }

                // Appends to the caller's list, so entries it already held remain.
                foreach (string barcode in FormatList)
                {
                    list.Add(barcode);
                }
            }
            catch (Exception e)
            {
                // Any exception, including a failure to start the program, is reported only
                // through the message text and the log.
                message = e.Message;
                LogReport.Send(60130, message);
                return false;
            }
            finally
            {
                process.Close();
            }
            return true;
        }

        private void EventHandler_OutputDataReceived_FormatMedia(object sender, DataReceivedEventArgs s)
        {
            // A null Data marks the end of the output stream.
            if (s.Data == null)
            {
                return;
            }
            // Lines containing the substring anywhere are kept from index 11 on; a 20-character
            // line yields its last 9 characters.
            if (s.Data.Contains("15013"))
            {
                FormatList.Add(s.Data.Substring(11));
            }
        }

        //=========================================================
        // Function Name	: KickCheckExe
        // Parameter	: string option, ref string message, string drive_letter
        // Return Value	: bool
        // Description	: Kick Check exe
        //=========================================================
        public bool KickCheckExe(string option, ref string message, string drive_letter)
        {
            // Output is not redirected here, so only the exit code decides the result.
            Process process = new Process();
            try
            {
                string CheckPath = RegistryAccess.GetCheckExe();
                if (CheckPath == "")
                {
                    message = string.Format(Properties.Resources.LtfsTools_KickCheckExe_1, CheckPath);
                    LogReport.Send(60131, message);
                    return false;
                }
                process.StartInfo.FileName = CheckPath;
                process.StartInfo.Arguments = String.Format("{0}{1}", SetLogLevel(), option);
                // The window is hidden through the start info instead of CreateNoWindow, since no
                // output is captured.
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                LogReport.Send(60102, String.Format(Properties.Resources.LtfsTools_Kick, CheckPath, process.StartInfo.Arguments));

                if (process.Start() == false)
                {
                    message = Properties.Resources.LtfsTools_NullReturn;
                    LogReport.Send(60131, message);
                    return false;
                }

                // for check log
                LogReport.Send(60151, drive_letter, process.Id.ToString());

                // Blocks the caller until the check program exits.
                process.WaitForExit();

                // for check log
                LogReport.Send(60152, drive_letter, process.Id.ToString());

                int exit = process.ExitCode;

                if (exit != 0)
                {
                    message = String.Format(Properties.Resources.LtfsTools_CheckError, exit.ToString());
                    LogReport.Send(60131, message);
                    return false;
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                LogReport.Send(60131, message);
                return false;
            }
            finally
            {
                process.Close();
            }
            return true;
        }

        //=========================================================
        // Function Name	: KickCheckExeGetList
        // Parameter	: string option, ref ArrayList list, ref string message, CHECK_TYPE type, string drive_letter
        // Return Value	: bool
        // Description	: Kick Check exe and get the list of report of check process
        //=========================================================
        public bool KickCheckExeGetList(string option, ref ArrayList list, ref string message, CHECK_TYPE type, string drive_letter)
        {
            Process process = new Process();
            try
            {
                string CheckPath = RegistryAccess.GetCheckExe();
                if (CheckPath == "")
                {
                    message = string.Format(Properties.Resources.LtfsTools_KickCheckExe_1, CheckPath);
                    LogReport.Send(60132, message);
                    return false;
                }

                // Cleared so state left by an earlier run cannot start the rollback block too
                // soon.
                bRetrieving = false;

                CheckList = new ArrayList();
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.FileName = CheckPath;
                process.StartInfo.Arguments = String.Format("{0}{1}", SetLogLevel(), option);
                LogReport.Send(60102, String.Format(Properties.Resources.LtfsTools_Kick, CheckPath, process.StartInfo.Arguments));

                // The handler is chosen before Start; an unknown type returns false without
                // starting, with the message unchanged.
                switch (type)
                {
                    case CHECK_TYPE.ROLLBACK_LIST:
                        process.OutputDataReceived += new DataReceivedEventHandler(EventHandler_OutputDataReceived_RollbackList);
                        break;
                    case CHECK_TYPE.CHECK_MEDIA:
                        process.OutputDataReceived += new DataReceivedEventHandler(EventHandler_OutputDataReceived_CheckMedia);
                        break;
                    default:
                        return false;
                }

                if (process.Start() == false)
                {
                    message = Properties.Resources.LtfsTools_NullReturn;
                    LogReport.Send(60132, message);
                    return false;
                }

                // for check log
                LogReport.Send(60151, drive_letter, process.Id.ToString());

                process.BeginOutputReadLine();

                process.WaitForExit();

                // for check log
                LogReport.Send(60152, drive_letter, process.Id.ToString());

                int exit = process.ExitCode;

                if (exit != 0)
                {
                    // Exit code 4 maps to the uncorrected message and 8 to the operational one;
                    // for example, exit 5 gives the generic text containing "5".
                    switch (exit)
                    {
                        case UNCORRECTED:
                            message = Properties.Resources.CheckFail_uncorrected;
                            break;
                        case OPERATIONAL_ERROR:
                            message = Properties.Resources.CheckFail_operational;
                            break;
                        default:
                            message = String.Format(Properties.Resources.LtfsTools_CheckError, exit.ToString());
                            break;
                    }
                    LogReport.Send(60131, message);
                    return false;
                }

                // Copies the filtered lines only after a zero exit, appending to the caller's
                // list.
                foreach (string rollback in CheckList)
                {
                        list.Add(rollback);
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                LogReport.Send(60132, message);
                return false;
            }
            finally
            {
                process.Close();
            }
            return true;
        }

        /// <summary>
        /// The order of the three tests matters: "close:" stops collection before the add, and the
        /// dashed line starts it after the add, so neither boundary line is kept. For the lines
        /// "head", dashes, "a", "b", "close: x", CheckList ends as a and b.
        /// </summary>
        private void EventHandler_OutputDataReceived_RollbackList(object sender, DataReceivedEventArgs s)
        {
            if (s.Data == null)
            {
                return;
            }
            if (s.Data.Contains("close:"))
            {
                bRetrieving = false;
            }
            if (bRetrieving)
            {
                CheckList.Add(s.Data);
            }
            if (s.Data.Contains("---------------------------------------------------------------------------"))
            {
                bRetrieving = true;
            }
        }

        private void EventHandler_OutputDataReceived_CheckMedia(object sender, DataReceivedEventArgs s)
        {
            if (s.Data == null)
            {
                return;
            }

            // Whole lines containing any of the five substrings are kept untrimmed, in output
            // order.
            if (s.Data.Contains("11223") || s.Data.Contains("16023") || s.Data.Contains("16024") || s.Data.Contains("16025") || s.Data.Contains("16026"))
            {
                CheckList.Add(s.Data);
            }
        }

        /// <summary>
        /// Maps the registry log level to a leading option: 2 gives "--quiet ", 4 gives "--trace ",
        /// anything else an empty string.
        /// </summary>
        private string SetLogLevel()
        {
            //Log level --quiet > default > --trace (higher << self)
            string option = "";
            int iLogLevel;
            // If the registry read fails, no option is added and the program runs at its default
            // level.
            if (RegistryAccess.GetMaxLogLevel(out iLogLevel))
            {
                //Configuration is made on basis of corresponding control
                switch (iLogLevel)
                {
                    case 2: option = "--quiet "; break;
                    case 4: option = "--trace "; break;
                    default: break;
                }
            }
            return option;
        }
    }
} // namespace PanelCommon
