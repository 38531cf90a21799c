/*
 * Talks to a per-drive server over a named pipe whose name is NamedPipe_LtfsExe followed by the
 * drive letter. Each public operation opens the pipe as a client and sends one packed
 * LTFS_EXE_MESSAGE, which carries a mode, a force flag that is always false and a purpose. It then
 * reads one packed LTFS_REPLY and closes the pipe. SendNamedPipeMessage and the two receive
 * helpers do the marshalling. Most public methods log send failures as 60125 and receive failures
 * as 60126, and a FAIL reply fills errMessage and is logged as 60128. Only UnmountMedia uses the
 * receive variant that also returns the device name and an in-use flag.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace PanelCommon
{
    public class LtfsExeMessage
    {
        // define structures 
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LTFS_EXE_MESSAGE
        {
            /// <summary>
            /// With Pack = 1 the message marshals to 12 bytes: two 4-byte enums plus a Boolean,
            /// which is marshalled by default as a 4-byte Win32 BOOL.
            /// </summary>
            private REQUEST_MODE mode;
            private Boolean force;
            private REQUEST_PURPOSE purpose;

            public LTFS_EXE_MESSAGE(REQUEST_MODE _mode, Boolean _force, REQUEST_PURPOSE _purpose)
            {
                this.mode = _mode;
                this.force = _force;
                this.purpose = _purpose;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LTFS_REPLY
        {
            /// <summary>
            /// The reply has a 20-byte header of five 4-byte fields, then devname and uuid. With
            /// the default ANSI char set each char marshals to one byte, so the arrays take 65 and
            /// 37 bytes and the whole reply takes 122.
            /// </summary>
            public LTFS_REPLY_CODE ret;
            public MEDIA_MODE mode;
            public UInt32 iocount;
            public UInt32 opencount;
            public UInt32 err;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = LEN_DEVNAME)]
            public char[] devname;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = LEN_UUID)]
            public char[] uuid;
        }

        // constant definitions
        private const String NamedPipe_LtfsExe = "\\\\.\\pipe\\IBM\\LinearTapeFileSystem\\";
        private const Int32 PIPE_TIMEOUT = 5000;
        private const Int32 LEN_DEVNAME = 65;
        private const Int32 LEN_UUID = 37;
        /// <summary>
        /// Compared with reply.err in ReceiveNamedPipeReplyGetDevname to tell a busy medium from
        /// other failures.
        /// </summary>
        private const Int32 ERROR_MEDIA_NOT_AVAILABLE = 4318;

        // enumerations
        private enum REQUEST_MODE
        {
            /// <summary>
            /// Values start at 1, so Mount is sent as 1 and Query as 4.
            /// </summary>
            Mount = 1,
            Unmount,
            Terminate,
            Query,
        }

        public enum REQUEST_PURPOSE
        {
            /// <summary>
            /// Sent as a 4-byte value: Format is 1, and NotSpecial, which Terminate and Mount use,
            /// is 7.
            /// </summary>
            Format = 1,
            Check,
            Rollback,
            Eject,
            Ejected,
            Error,
            NotSpecial,
        }

        private enum LTFS_REPLY_CODE
        {
            /// <summary>
            /// The receive helpers treat only FAIL (-1) as an error, and any other value counts as
            /// success.
            /// </summary>
            SUCCESS = 0,
            FAIL = -1,
        }
        
        private enum MEDIA_MODE
        {
            Empty = 0,
            NonLTFS,
            LTFS,
            Ejecting,
            Formatting,
            Checking,
            Rollbacking,
            Unmounted,
        }

        /// <summary>
        /// Sends Terminate for the drive. Unlike the other operations it returns true when the pipe
        /// cannot be opened, so false means only a send or reply failure. errMessage is set only
        /// for a FAIL reply.
        /// </summary>
        public bool TerminateDrive(string drive_letter, ref string errMessage)
        {
            // open pipe
            StringBuilder pipeName = new StringBuilder();
            pipeName.AppendFormat("{0}{1}", NamedPipe_LtfsExe, drive_letter);
            NamedPipe np = new NamedPipe(pipeName.ToString());
            if (!np.OpenClient())
            {
                // LTFS driver has not yet registered to LTFS Core.
            }
            else
            {
                // send message
                if (!SendNamedPipeMessage(np, REQUEST_MODE.Terminate, REQUEST_PURPOSE.NotSpecial))
                {
                    LogReport.Send(60125, Properties.Resources.LtfsExeMessage_TerminateDrive);
                    np.Close();
                    return (false);
                }

                // read reply message
                if (!ReceiveNamedPipeReply(np, ref errMessage))
                {
                    LogReport.Send(60126, Properties.Resources.LtfsExeMessage_TerminateDrive);
                    np.Close();
                    return (false);
                }

                // close pipe
                np.Close();
            }

            return (true);
        }

        /// <summary>
        /// Sends Mount. Returns false when the pipe can't be opened, the exchange fails or the
        /// reply is FAIL, and true otherwise.
        /// </summary>
        public bool MountMedia(string drive_letter, ref string errMessage)
        {
            // open pipe
            StringBuilder pipeName = new StringBuilder();
            pipeName.AppendFormat("{0}{1}", NamedPipe_LtfsExe, drive_letter);
            NamedPipe np = new NamedPipe(pipeName.ToString());
            if (np.OpenClient())
            {
                // send message
                if (!SendNamedPipeMessage(np, REQUEST_MODE.Mount, REQUEST_PURPOSE.NotSpecial))
                {
                    LogReport.Send(60125, Properties.Resources.LtfsExeMessage_MountMedia);
                    np.Close();
                    return (false);
                }

                // read reply message
                if (!ReceiveNamedPipeReply(np, ref errMessage))
                {
                    LogReport.Send(60126, Properties.Resources.LtfsExeMessage_MountMedia);
                    np.Close();
                    return (false);
                }

                // close pipe
                np.Close();
            }
            else
            {
                // Eject or Mount with MountCheck: LTFS driver might not yet register to LTFS Core.
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Sends Unmount with the caller's purpose. devname and in_use are assigned before any
        /// early return, so callers can read them on every path. devname is filled only on success,
        /// and in_use only on a busy-medium failure.
        /// </summary>
        public bool UnmountMedia(string drive_letter, REQUEST_PURPOSE purpose, ref string errMessage, out string devname, out bool in_use)
        {
            devname = "";
            in_use = false;
            // open pipe
            StringBuilder pipeName = new StringBuilder();
            pipeName.AppendFormat("{0}{1}", NamedPipe_LtfsExe, drive_letter);
            LogReport.Send(60102, String.Format("pipeName={0}", pipeName.ToString()));
            NamedPipe np = new NamedPipe(pipeName.ToString());
            if (np.OpenClient())
            {
                // send message
                if (!SendNamedPipeMessage(np, REQUEST_MODE.Unmount, purpose))
                {
                    LogReport.Send(60125, Properties.Resources.LtfsExeMessage_UnmountMedia);
                    np.Close();
                    return (false);
                }

                // read reply message
                if (!ReceiveNamedPipeReplyGetDevname(np, ref errMessage, ref devname, ref in_use))
                {
                    LogReport.Send(60126, Properties.Resources.LtfsExeMessage_UnmountMedia);
                    np.Close();
                    return (false);
                }

                // close pipe
                np.Close();
            }
            else
            {
                // Eject or Unmount with MountCheck: LTFS driver might not yet register to LTFS Core.
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Works like UnmountMedia with purpose Ejected, but reads no device name back.
        /// </summary>
        public bool UnmountMediaForEjected(string drive_letter, ref string errMessage)
        {
            // open pipe
            StringBuilder pipeName = new StringBuilder();
            pipeName.AppendFormat("{0}{1}", NamedPipe_LtfsExe, drive_letter);
            LogReport.Send(60102, String.Format("pipeName={0}", pipeName.ToString()));
            NamedPipe np = new NamedPipe(pipeName.ToString());
            if (np.OpenClient())
            {
                // send message
                if (!SendNamedPipeMessage(np, REQUEST_MODE.Unmount, REQUEST_PURPOSE.Ejected))
                {
                    LogReport.Send(60125, Properties.Resources.LtfsExeMessage_UnmountMedia4Eject);
                    np.Close();
                    return (false);
                }

                // read reply message
                if (!ReceiveNamedPipeReply(np, ref errMessage))
                {
                    LogReport.Send(60126, Properties.Resources.LtfsExeMessage_UnmountMedia4Eject);
                    np.Close();
                    return (false);
                }

                // close pipe
                np.Close();
            }
            else
            {
                // Eject or Unmount with MountCheck: LTFS driver might not yet register to LTFS Core.
                return (false);
            }

            return (true);
        }


        /// <summary>
        /// Best-effort Unmount with purpose Error: nothing is returned, and failures to open, send
        /// or receive are not logged here. A FAIL reply is still logged as 60128 by
        /// ReceiveNamedPipeReply.
        /// </summary>
        public void ReportErrorToLtfsExe(string drive_letter)
        {
            // open pipe
            StringBuilder pipeName = new StringBuilder();
            pipeName.AppendFormat("{0}{1}", NamedPipe_LtfsExe, drive_letter);
            LogReport.Send(60102, String.Format("pipeName={0}", pipeName.ToString()));
            NamedPipe np = new NamedPipe(pipeName.ToString());
            if (np.OpenClient())
            {
                // send message
                if (!SendNamedPipeMessage(np, REQUEST_MODE.Unmount, REQUEST_PURPOSE.Error))
                {
                    np.Close();
                    return;
                }

                // read reply message
                String errMessage = "";
                if (!ReceiveNamedPipeReply(np, ref errMessage))
                {
                    np.Close();
                    return;
                }

                // close pipe
                np.Close();
            }
        }


        /// <summary>
        /// Builds the message with force set to false, marshals it into a pinned byte array of
        /// Marshal.SizeOf bytes and sends it in one call. If np.SendMessage returns false, the
        /// method returns false without logging. A marshalling or send exception is logged as 60127
        /// and also returns false.
        /// </summary>
        private Boolean SendNamedPipeMessage(NamedPipe np, REQUEST_MODE mode, REQUEST_PURPOSE purpose)
        {
            // create a message instance
            LTFS_EXE_MESSAGE message = new LTFS_EXE_MESSAGE(mode, false, purpose);

            int size = Marshal.SizeOf(typeof(LTFS_EXE_MESSAGE));
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                // serialize message
                byte[] bytes = new byte[size];
                // Pinning keeps the array at a fixed address while StructureToPtr writes through
                // the raw pointer; the handle is freed right after.
                GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                Marshal.StructureToPtr(message, handle.AddrOfPinnedObject(), false);
                handle.Free();

                if (!np.SendMessage(bytes, size))
                {
                    return (false);
                }
            }
            catch (Exception e)
            {
                LogReport.Send(60127, e.Message);
                return (false);
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            return (true);
        }
        
        /// <summary>
        /// Expects exactly Marshal.SizeOf(LTFS_REPLY) bytes. If np.ReceiveMessage returns false,
        /// the result is false and nothing is logged here. On a FAIL reply, errMessage gets the
        /// error number and its text.
        /// </summary>
        private Boolean ReceiveNamedPipeReply(NamedPipe np, ref string errMessage)
        {
            try
            {
                Int32 size = Marshal.SizeOf(typeof(LTFS_REPLY));
                byte[] bytes = new byte[size];
                if (!np.ReceiveMessage(ref bytes, size))
                {
                    return (false);
                }

                // deserialize message
                GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                LTFS_REPLY reply = (LTFS_REPLY)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(LTFS_REPLY));
                handle.Free();

                if (reply.ret == LTFS_REPLY_CODE.FAIL)
                {
                    // Example: err 5 gives "[5] " followed by the text from
                    // Misc.GetErrorMessage(5).
                    errMessage = String.Format("[{0}] {1}", reply.err.ToString(), Misc.GetErrorMessage(reply.err));
                    LogReport.Send(60128, errMessage);
                    return (false);
                }
            }
            catch (Exception e)
            {
                LogReport.Send(60127, e.Message);
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Runs the same exchange as ReceiveNamedPipeReply, but on FAIL it also logs err and both
        /// counters, and on success it copies devname out of the reply.
        /// </summary>
        private Boolean ReceiveNamedPipeReplyGetDevname(NamedPipe np, ref string errMessage, ref string devname, ref bool in_use)
        {
            try
            {
                Int32 size = Marshal.SizeOf(typeof(LTFS_REPLY));
                byte[] bytes = new byte[size];
                if (!np.ReceiveMessage(ref bytes, size))
                {
                    return (false);
                }

                // deserialize message
                GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                LTFS_REPLY reply = (LTFS_REPLY)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(LTFS_REPLY));
                handle.Free();

                if (reply.ret == LTFS_REPLY_CODE.FAIL)
                {
                    errMessage = String.Format("[{0}] {1}", reply.err.ToString(), Misc.GetErrorMessage(reply.err));
                    LogReport.Send(60128, errMessage);
                    LogReport.Send(60101, String.Format("err={0}, opencount={1}, iocount={2}", reply.err.ToString(), reply.opencount.ToString(), reply.iocount.ToString()));
                    // in_use is set only for error 4318 with a non-zero open or I/O count. For
                    // example, err 4318 with opencount 1 and iocount 0 sets it, while err 4318
                    // with both counts zero leaves it false. Either way the method returns false.
                    if(reply.err == ERROR_MEDIA_NOT_AVAILABLE)
                    {
                        if(reply.opencount != 0 || reply.iocount != 0)
                        {
                            in_use = true;
                        }
                    }
                    return (false);
                }

                // get devname string
                StringBuilder devnameBuilder = new StringBuilder();
                // Characters are copied up to the first NUL; if none appears within 65, all 65 are
                // taken.
                for (int n = 0; n < LEN_DEVNAME; n++)
                {
                    if (reply.devname[n] == '\0')
                    {
                        break;
                    }
                    devnameBuilder.Append(reply.devname[n]);
                }
                devname = devnameBuilder.ToString();
            }
            catch (Exception e)
            {
                LogReport.Send(60127, e.Message);
                return (false);
            }

            return (true);
        }
    }
}
