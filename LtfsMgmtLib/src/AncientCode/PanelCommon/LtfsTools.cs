/*
 * Runs the format and check tools named in the registry as child processes, waits for each to
 * exit, and turns the exit code into a true/false result plus a message that is also sent to
 * LogReport. KickFormatExe and KickCheckExeGetList redirect standard output and pass each line to
 * a private handler, which appends selected lines to the FormatList or CheckList field. After the
 * process exits, those lines are copied into the caller's list. Both lists and bRetrieving are
 * instance state reset at the start of each call, so calls on one instance must not overlap.
 * SetLogLevel adds a verbosity switch taken from the registry to every command line.
 */
using System;
using System.Diagnostics;
using System.Collections;


namespace LtfsMgmtLib.AncientCode.PanelCommon
{
    public class LtfsTools
    {
        /// <summary>
        /// Exit code of the check tool that KickCheckExeGetList reports with the
        /// CheckFail_uncorrected message; OPERATIONAL_ERROR below is the code that gets
        /// CheckFail_operational.
        /// </summary>
        private const Int32 UNCORRECTED =         4;
        private const Int32 OPERATIONAL_ERROR = 8;
        /// <summary>
        /// Filled by the format output handler on a thread-pool thread while KickFormatExe waits;
        /// replaced with a new list on each call.
        /// </summary>
        ArrayList FormatList;
        /// <summary>
        /// Filled by whichever check output handler KickCheckExeGetList attached; replaced with a
        /// new list on each call.
        /// </summary>
        ArrayList CheckList;
        // -- Add Process.OutputDataReceived --
        private bool                        bRetrieving = false;                  // Process.OutputDataReceived出力存在判別フラグ

        /// <summary>
        /// Chooses which output handler KickCheckExeGetList attaches, and so which lines end up in
        /// the returned list.
        /// </summary>
        public enum CHECK_TYPE
        {            
            ROLLBACK_LIST,
            CHECK_MEDIA
        };
 
        //kick process methods
        public Boolean KickFormatExe(string option, ref ArrayList list, ref string message, string drive_letter)
        {
            Process p = new Process();
            int ret;

            try
            {
                string cmd;
                string path;
                string arg;

                // Returns the executable and, through out parameters, text placed before and after
                // the option; an empty executable aborts before any process is created.
                cmd = RegistryAccess.GetFormatExe(out path, out arg);
                if (cmd == "")
                {
                    message = string.Format(Properties.Resources.LtfsTools_KickFormatExe_1, cmd);
                    LogReport.Send(60130, message);//ERR
                    return false;
                }

                // The four parts are joined with no separator, so any spacing has to come from the
                // parts themselves; SetLogLevel supplies its own trailing space.
                string arguments = string.Format("{0}{1}{2}{3}",path, SetLogLevel(), option, arg);
                FormatList = new ArrayList();

                // -- Process.OutputDataReceived --
                p.StartInfo.CreateNoWindow = true;
                // Shell execution must be off for output redirection, and redirection is what
                // makes OutputDataReceived fire.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                // -- Process.OutputDataReceived --
                p.StartInfo.FileName = cmd;
                p.StartInfo.Arguments = arguments;

                LogReport.Send(60102, string.Format(Properties.Resources.LtfsTools_Kick, cmd, p.StartInfo.Arguments));//ACS

                // -- Process.OutputDataReceived --
                p.OutputDataReceived += new DataReceivedEventHandler(EventHandler_OutputDataReceived_FormatMedia);

                if (p.Start() == false)
                {
                    message = Properties.Resources.LtfsTools_NullReturn;
                    LogReport.Send(60130, message);//ERR
                    return false;
                }

                LogReport.Send(60151, drive_letter, p.Id.ToString());

                // -- Process.OutputDataReceived --
                p.BeginOutputReadLine();

                // The parameterless WaitForExit also waits until the asynchronous handler has seen
                // the end of the stream, so FormatList is complete when it is copied below.
                p.WaitForExit();
                
                LogReport.Send(60152, drive_letter, p.Id.ToString());

                ret = p.ExitCode;

                // Exit codes 0 and 1 both count as success; anything else, negative codes
                // included, fails with the code in the message.
                if (ret != 0 && ret != 1)
                {
                    message = string.Format(Properties.Resources.LtfsTools_FormatError, ret.ToString());
                    LogReport.Send(60130, message);//ERR
                    return false;
                }

                // Lines are appended to whatever the caller's list already holds, so list must be
                // non-null.
                foreach (string data in FormatList)
                {
                    list.Add(data);
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                LogReport.Send(60130, message);//ERR
                return false;
            }
            finally
            {
                // Runs on every path, early returns included, and releases the process object
                // without stopping the tool.
                p.Close();
            }

            return true;
        }

        // -- Process.OutputDataReceived --
        // 15013:form percent print
        private void EventHandler_OutputDataReceived_FormatMedia(object sender, DataReceivedEventArgs s)
        {
            // A null Data marks the end of the redirected stream.
            if(s.Data == null)
            {
                return;
            }

            // Only lines containing the text 15013 are kept, with their first 11 characters
            // dropped.
            if (s.Data.Contains("15013"))
            {
                FormatList.Add(s.Data.Substring(11));
            }
        }

        /// <summary>
        /// read or write register and run a ltfsck.exe process
        /// </summary>
        /// <param name="option">options of ltfsck.exe</param>
        /// <param name="message">a string</param>
        /// <returns>A notification that notifies success, warning or fault of processing</returns>
        public Boolean KickCheckExe(string option, ref string message, string drive_letter)
        {
            Process p = new Process();
            int ret;

            try
            {
                string cmd;
                string path;
                string arg;

                cmd = RegistryAccess.GetCheckExe(out path, out arg);
                if (cmd == "")
                {
                    message = string.Format(Properties.Resources.LtfsTools_KickCheckExe_1, cmd);
                    LogReport.Send(60131, message);//ERR
                    return false;
                }

                // No redirection is set up here, so the tool's output is not captured and only its
                // exit code is used.
                p.StartInfo.FileName = cmd;
                p.StartInfo.Arguments = string.Format("{0}{1}{2}{3}", path, SetLogLevel(), option, arg);
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                LogReport.Send(60102, string.Format(Properties.Resources.LtfsTools_Kick, cmd, p.StartInfo.Arguments));//ACS
                if (p.Start() == false)
                {
                    message = Properties.Resources.LtfsTools_NullReturn;
                    LogReport.Send(60131, message);//ERR
                    return false;
                }

                LogReport.Send(60151, drive_letter, p.Id.ToString());
                p.WaitForExit();
                LogReport.Send(60152, drive_letter, p.Id.ToString());

                ret = p.ExitCode;

                // Same 0-or-1 success rule as KickFormatExe, written as a range test.
                if (ret < 0 || 1 < ret)
                {
                    message = string.Format(Properties.Resources.LtfsTools_CheckError, ret.ToString());
                    LogReport.Send(60131, message);//ERR
                    return false;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                LogReport.Send(60131, message);//ERR
                return false;
            }
            finally
            {
                p.Close();
            }

            return true;
        }

        // --Add Process.OutputDataReceived --
        public Boolean KickCheckExeGetList(string option, ref ArrayList list, ref string message, CHECK_TYPE type, string drive_letter)
        {
            Process p = new Process();
            int ret;

            try
            {
                string cmd;
                string path;
                string arg;

                cmd = RegistryAccess.GetCheckExe(out path, out arg);
                if (cmd == "")
                {
                    message = string.Format(Properties.Resources.LtfsTools_KickCheckExe_1, cmd);
                    LogReport.Send(60132, message);//ERR
                    return false;
                }

                // Collection stays off until a separator line appears in rollback-list output.
                this.bRetrieving = false;
                this.CheckList = new ArrayList();

                // -- Process.OutputDataReceived --
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                // -- Process.OutputDataReceived --

                p.StartInfo.FileName = cmd;
                p.StartInfo.Arguments = string.Format("{0}{1}{2}{3}", path, SetLogLevel(), option, arg);

                LogReport.Send(60102, string.Format(Properties.Resources.LtfsTools_Kick, cmd, p.StartInfo.Arguments));//ACS

                // -- Process.OutputDataReceived --

                switch (type)
                {
                    // Rollback mode collects the lines between a dashed separator and a close:
                    // line; check-media mode collects lines containing any of five numbers. Any
                    // other type returns false before a process starts, with message left
                    // unchanged.
                    case CHECK_TYPE.ROLLBACK_LIST:
                        p.OutputDataReceived += new DataReceivedEventHandler(EventHandler_OutputDataReceived_RollbackList);
                        break;
                    case CHECK_TYPE.CHECK_MEDIA:
                        p.OutputDataReceived += new DataReceivedEventHandler(EventHandler_OutputDataReceived_CheckMedia);
                        break;
                    default:
                        return false;
                }

                if (p.Start() == false)
                {
                    message = Properties.Resources.LtfsTools_NullReturn;
                    LogReport.Send(60132, message);//ERR
                    return false;
                }

                LogReport.Send(60151, drive_letter, p.Id.ToString());

                // -- Process.OutputDataReceived --
                p.BeginOutputReadLine();

                p.WaitForExit();

                LogReport.Send(60152, drive_letter, p.Id.ToString());
                ret = p.ExitCode;

                if (ret < 0 || 1 < ret)
                {
                    // ExitCode=4, ExitCode=8.
                    switch (ret)
                    {
                        case UNCORRECTED:
                            message = Properties.Resources.CheckFail_uncorrected;
                            break;
                        case OPERATIONAL_ERROR:
                            message = Properties.Resources.CheckFail_operational;
                            break;
                        default:
                            message = string.Format(Properties.Resources.LtfsTools_CheckError, ret.ToString());
                            break;
                    }


                    LogReport.Send(60131, message);//ERR
                    return false;
                }

                foreach (string data in CheckList)
                {
                    list.Add(data);
                }

            }
            catch (Exception ex)
            {
                message = ex.Message;
                LogReport.Send(60132, message);//ERR
                return false;
            }
            finally
            {
                p.Close();
            }

            return true;
        }

        /// <summary>
        /// Order matters: the close: test runs before the add and the separator test after it, so
        /// neither marker line is stored. For the lines header, dashes, a, b, close: 1 the list
        /// becomes a, b. A later separator would start collecting again.
        /// </summary>
        private void EventHandler_OutputDataReceived_RollbackList(object sender, DataReceivedEventArgs s)
        {
            if (s.Data == null)
            {
                return;
            }

            if (s.Data.Contains("close:"))
            {
                this.bRetrieving = false;
            }

            if (this.bRetrieving)
            {
                this.CheckList.Add(s.Data);
            }
            if (s.Data.Contains("---------------------------------------------------------------------------"))
            {
                this.bRetrieving = true;
            }
        }

        private void EventHandler_OutputDataReceived_CheckMedia(object sender, DataReceivedEventArgs s)
        {
            if (s.Data == null)
            {
                return;
            }

            // Keeps any line that contains one of these five numbers anywhere in its text, in
            // arrival order.
            if (s.Data.Contains("11223") ||
                s.Data.Contains("16023") || 
                s.Data.Contains("16024") ||
                s.Data.Contains("16025") ||
                s.Data.Contains("16026"))
            {
                this.CheckList.Add(s.Data);
            }
        }

        /// <summary>
        /// Maps the registry maximum log level to a tool switch: 2 gives --quiet, 4 gives --trace,
        /// and any other level or a failed registry read gives an empty string. Each switch ends in
        /// a space so the option text can follow it directly.
        /// </summary>
        private string SetLogLevel()
        {
            string opt_level = "";
            int loglevel;
            if (RegistryAccess.GetMaxLogLevel(out loglevel) == true)
            {
                switch (loglevel)
                {
                    case 2:
                        opt_level = "--quiet ";
                        break;
                    case 4:
                        opt_level = "--trace ";
                        break;
                    default:
                        //Nothing to do.
                        break;
                }
            }

            return opt_level;
        }
    }

}
