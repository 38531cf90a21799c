using System;
using System.IO.Pipes;
using System.IO;


namespace PanelCommon
{
    // Class for to send notice to ConfigThread.
    public class NoticeSender
    {
        public enum return_code : int
        {
            no_error = 0,
            timeout = 1,
            other = 2
        }

        // NamedPipe name of NoticeReceiver.
        private const string NamedPipe_NoticeReceiver = @"\\.\pipe\IBM\LinearTapeFileSystem\NoticeReceiver";
        private const string NamedPipe_Wait = @"\\.\pipe\IBM\LinearTapeFileSystem\ConfigThread\wait";

        //=========================================================
        // Function Name	: SetUserName
        // Parameter	: string user_name
        // Return Value	: bool
        // Description	: User name send, the CfgThread to carry out LoginUser.
        //=========================================================
        public bool SetUserName(string user_name)
        {
            LogReport.Send(60102, String.Format("SendUserName {0}", user_name));
            string err = "";
            return_code c = SendNotice(NamedPipe_NoticeReceiver, "SetLoginUser", user_name, /* NamedPipe Timeout*/10000, ref err);
            if (c != return_code.no_error)
            {
                return false;
            }
            return true;
        }

        //=========================================================
        // Function Name	: ForceLoad
        // Parameter	: string drive_letter
        // Return Value	: bool
        // Description	: Drive letter send, the CfgThread to carry out ForceLoad.
        //=========================================================
        public bool ForceLoad(string drive_letter)
        {
            LogReport.Send(60102, String.Format("ForceLoad {0}", drive_letter));
            string err = "";
            return_code c = SendNotice(NamedPipe_NoticeReceiver, "ForceLoad", drive_letter.ToUpper(), /* NamedPipe Timeout*/10000, ref err);
            if (c != return_code.no_error)
            {
                return false;
            }
            return true;
        }

        //=========================================================
        // Function Name	: OpenConfigPanel
        // Parameter	: ref string err
        // Return Value	: bool
        // Description	: Notice send, the CfgThread to open ConfigPanel.
        //=========================================================
        public bool OpenConfigPanel(ref string err)
        {
            LogReport.Send(60102, "OpenConfigPane");
            string send_err = "";
            return_code c = SendNotice(NamedPipe_Wait, "1", /* NamedPipe Timeout*/5000, ref send_err);
            if (c != return_code.no_error)
            {
                err = send_err;
                return false;
            }
            return true;
        }

        //=========================================================
        // Function Name	: CloseConfigPanel
        // Parameter	: ref string err
        // Return Value	: return_code
        // Description	: End Process.
        //=========================================================
        public return_code CloseConfigPanel(ref string err)
        {
            LogReport.Send(60102, "CloseConfigPane");
            string response = "";
            return SendReceiveNotice(NamedPipe_Wait, "4", ref response, /* NamedPipe Timeout*/5000, ref err);
        }

        //=========================================================
        // Function Name	: SendNotice
        // Parameter	: string named_pipe, string message, int timeout, ref string err
        // Return Value	: return_code
        // Description	: Send Notice.
        //=========================================================
        private return_code SendNotice(string named_pipe, string message, int timeout, ref string err)
        {
            return_code ret = return_code.no_error;
            try
            {
                using (NamedPipeClientStream namedPipeClientStream = new NamedPipeClientStream(".", named_pipe))
                {
                    namedPipeClientStream.Connect(timeout);
                    using (StreamWriter writer = new StreamWriter(namedPipeClientStream))
                    {
                        writer.AutoFlush = true;
                        writer.WriteLine(message);
                    }
                }
            }
            catch (TimeoutException e) { ret = return_code.timeout; err = e.Message; }
            catch (Exception e) { ret = return_code.other; err = e.Message; }
            return ret;
        }

        //=========================================================
        // Function Name	: SendNotice
        // Parameter	: string named_pipe, string message1, string message2, int timeout, ref string err
        // Return Value	: return_code
        // Description	: Send Notice.
        //=========================================================
        private return_code SendNotice(string named_pipe, string message1, string message2, int timeout, ref string err)
        {
            return_code ret = return_code.no_error;
            try
            {
                using (NamedPipeClientStream namedPipeClientStream = new NamedPipeClientStream(".", named_pipe))
                {
                    namedPipeClientStream.Connect(timeout);
                    using (StreamWriter writer = new StreamWriter(namedPipeClientStream))
                    {
                        writer.AutoFlush = true;
                        writer.WriteLine(message1);
                        writer.WriteLine(message2);
                    }
                }
            }
            catch (TimeoutException e) { ret = return_code.timeout; err = e.Message; }
            catch (Exception e) { ret = return_code.other; err = e.Message; }
            return ret;
        }

        //=========================================================
        // Function Name	: SendReceiveNotice
        // Parameter	: string named_pipe, string message, ref string response, int timeout, ref string err
        // Return Value	: return_code
        // Description	: Send and Receive Notice.
        //=========================================================
        public return_code SendReceiveNotice(string named_pipe, string message, ref string response, int timeout, ref string err)
        {
            return_code ret = return_code.no_error;
            try
            {
                using (NamedPipeClientStream namedPipeClientStream = new NamedPipeClientStream(".", named_pipe))
                {
                    namedPipeClientStream.Connect(timeout);
                    using (StreamReader reader = new StreamReader(namedPipeClientStream))
                    {
                        using (StreamWriter writer = new StreamWriter(namedPipeClientStream))
                        {
                            writer.AutoFlush = true;
                            writer.WriteLine(message);
                            response = reader.ReadLine();
                        }
                    }
                }
            }
            catch (TimeoutException e) { ret = return_code.timeout; err = e.Message; }
            catch (Exception e) { ret = return_code.other; err = e.Message; }
            return ret;
        }
    }
} // namespace PanelCommon
