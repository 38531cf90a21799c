/*
 * Sends one-shot control requests (mount, unmount, terminate) to a per-drive named pipe server and
 * turns its fixed-size binary reply into a success flag, an error text and, for unmount, a device
 * name and busy flag. Each public method builds the pipe name from a constant prefix plus the
 * drive letter, opens a client, sends one request struct and reads one reply struct before
 * closing. The request and reply layouts are marshalled byte-for-byte, so they must match the
 * server's layout exactly. Failures are logged through LogReport, and most public methods report
 * them as a false return.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using LtfsMgmtLib.AncientCode.PanelCommon.Properties;
using NamedPipe = PanelCommon.NamedPipe;


namespace LtfsMgmtLib.AncientCode.PanelCommon
{
    /// <summary>
    /// Holds no per-instance state, so each call opens, uses and closes its own pipe and calls do
    /// not depend on one another.
    /// </summary>
    public class LtfsExeMessage
    {
        // Named Pipe interface
        private const String NamedPipe_LtfsExe = "\\\\.\\pipe\\IBM\\LinearTapeFileSystem\\";
        private const int PIPE_TIMEOUT = 5000;     // time out for waiting named pipe [ms]
        /// <summary>
        /// Fixed character counts of the reply's devname and uuid arrays; they set the reply size
        /// and bound the devname scan.
        /// </summary>
        private const int LEN_DEVNAME = 65;
        private const int LEN_UUID = 37;

        /// <summary>
        /// Passed to the server as the request's purpose field; public so callers of UnmountMedia
        /// can choose it, while the other methods fix it themselves.
        /// </summary>
        public enum REQUEST_PURPOSE
        {
            Format = 1,
            Check = 2,
            Rollback = 3,
            Eject = 4,
            Ejected = 5,
            Error = 6,
            NotSpecial = 7,
        };

        // Error No.
        private const uint ERROR_MEDIA_NOT_AVAILABLE = 4318;    // 0x10DE ERROR_MEDIA_NOT_AVAILABLE


        // messages
        private enum REQUEST_MODE
        {
            /// <summary>
            /// Numeric values go on the wire as the first field of the request, so changing them
            /// changes what the server receives.
            /// </summary>
            Mount = 0x01,
            Unmount = 0x02,
            Terminate = 0x03,
            Query = 0x04,
        };

        /// <summary>
        /// Media state reported by the server in the reply's mode field.
        /// </summary>
        private enum MEDIA_MODE
        {
            Empty = 0,
            NonLTFS = 1,
            LTFS = 2,
            Ejecting = 3,
            Formatting = 4,
            Checking = 5,
            Rollbacking = 6,
            Unmounted = 7,
        };

        /// <summary>
        /// Only FAIL (-1) is tested by the receive methods; any other value, including ones not
        /// listed here, counts as success.
        /// </summary>
        private enum LTFS_REPLY_CODE
        {
            SUCCESS = 0,
            FAIL = -1,
        };

        // message data
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LTFS_EXE_MESSAGE
        {
            /// <summary>
            /// Pack = 1 keeps the fields back to back with no padding, in declaration order, so the
            /// byte image is mode, force, purpose.
            /// </summary>
            REQUEST_MODE    mode;
            bool            force;
            REQUEST_PURPOSE purpose;

            /// <summary>
            /// Sets every field; SendNamedPipeMessage always passes false for force.
            /// </summary>
            public LTFS_EXE_MESSAGE(REQUEST_MODE _mode, bool _force, REQUEST_PURPOSE _purpose)
            {
                this.mode = _mode;
                this.force = _force;
                this.purpose = _purpose;
            }
        }

        /// <summary>
        /// Reply image read back from the server; field order and sizes must match what the server
        /// writes, or later fields decode from the wrong offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LTFS_REPLY
        {
            // LTFS_REPLY_CODE ret 
            public LTFS_REPLY_CODE  ret;
            // MEDIA_MODE       mode 
            public MEDIA_MODE       mode;
            /// <summary>
            /// Read only on the unmount path, where a nonzero value together with error 4318 marks
            /// the media as in use.
            /// </summary>
            public uint             iocount;
            public uint             opencount;
            public uint err;
            /// <summary>
            /// Marshalled as a fixed-length inline array; the text may end early with a NUL
            /// character.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = LEN_DEVNAME)]
            public char[] devname;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = LEN_UUID)]
            public char[] uuid;
        };


        /************************************
         * Terminate Drive
         ************************************/
        public bool TerminateDrive(string drive_letter, ref string errMessage)
        {
            // Pipe name is the constant prefix with the drive letter appended, so drive "E" gives
            // the prefix ending in "E".
            StringBuilder pipeName = new StringBuilder();
            pipeName.AppendFormat("{0}{1}", NamedPipe_LtfsExe, drive_letter);
            NamedPipe np = new NamedPipe(pipeName.ToString());

            // The pipe is closed on every path that opened it: after a send failure, after a
            // receive failure, and after success.
            if (np.OpenClient())
            {
                // Send Message
                if (!SendNamedPipeMessage(np, REQUEST_MODE.Terminate, REQUEST_PURPOSE.NotSpecial))
                {
                    // Send and receive failures are logged under different codes with the method's
                    // resource text, so the log shows which step failed.
                    LogReport.Send(60125, Resources.LtfsExeMessage_TerminateDrive);
                    np.Close();
                    return false;
                }

                // Get Message
                if (!ReceiveNamedPipeReply(np, ref errMessage))
                {
                    LogReport.Send(60126, Resources.LtfsExeMessage_TerminateDrive);
                    np.Close();
                    return false;
                }

                np.Close();
            }

            return true;
        }


        /************************************
         * Mount media
         ************************************/
        public bool MountMedia(string drive_letter, ref string errMessage)
        {
            // Same send-then-receive exchange as TerminateDrive, with Mount and no special
            // purpose.
            StringBuilder pipeName = new StringBuilder();
            pipeName.AppendFormat("{0}{1}", NamedPipe_LtfsExe, drive_letter);
            NamedPipe np = new NamedPipe(pipeName.ToString());

            if (np.OpenClient())
            {
                // Send Message
                if (!SendNamedPipeMessage(np, REQUEST_MODE.Mount, REQUEST_PURPOSE.NotSpecial))
                {
                    LogReport.Send(60125, Resources.LtfsExeMessage_MountMedia);
                    np.Close();
                    return false;
                }

                // Get Message
                if (!ReceiveNamedPipeReply(np, ref errMessage))
                {
                    LogReport.Send(60126, Resources.LtfsExeMessage_MountMedia);
                    np.Close();
                    return false;
                }

                np.Close();
            }
            else
            {
                // A pipe that cannot be opened is reported as failure.
                return false;
            }

            return true;
        }


        /************************************
         * Unmount media
         ************************************/
        public bool UnmountMedia(string drive_letter, REQUEST_PURPOSE purpose, ref string errMessage, out string devname, out bool in_use)
        {
            // open pipe
            devname = "";
            // Outputs are set before any early return, so callers get an empty name and false even
            // when the pipe cannot be opened.
            in_use = false;
            StringBuilder pipeName = new StringBuilder();
            pipeName.AppendFormat("{0}{1}", NamedPipe_LtfsExe, drive_letter);

            LogReport.Send(60102, String.Format("pipeName={0}", pipeName.ToString()));
            NamedPipe np = new NamedPipe(pipeName.ToString());

            // Uses the caller's purpose and the devname-aware receive, which also fills in in_use
            // when the server refuses the unmount.
            if (np.OpenClient())
            {

                // Send Message
                if (!SendNamedPipeMessage(np, REQUEST_MODE.Unmount, purpose))
                {
                    LogReport.Send(60125, Resources.LtfsExeMessage_UnmountMedia);
                    np.Close();
                    return false;
                }

                // Get Message
                if (!ReceiveNamedPipeReplyGetDevname(np, ref errMessage, ref devname, ref in_use))
                {
                    LogReport.Send(60126, Resources.LtfsExeMessage_UnmountMedia);
                    np.Close();
                    return false;
                }

                np.Close();
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unmount request with the Ejected purpose; only success or failure and the error text are
        /// returned, with no device name.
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
                // Send Message
                if (!SendNamedPipeMessage(np, REQUEST_MODE.Unmount, REQUEST_PURPOSE.Ejected))
                {
                    LogReport.Send(60125, Resources.LtfsExeMessage_UnmountMedia4Eject);
                    np.Close();
                    return false;
                }

                // Get Message
                if (!ReceiveNamedPipeReply(np, ref errMessage))
                {
                    LogReport.Send(60126, Resources.LtfsExeMessage_UnmountMedia4Eject);
                    np.Close();
                    return false;
                }

                np.Close();
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends an Unmount request with the Error purpose and discards the result; failures are
        /// neither logged nor returned beyond the pipe-name log line.
        /// </summary>
        public void ReportErrorToLtfsExe(string drive_letter)
        {
            StringBuilder pipeName = new StringBuilder();
            pipeName.AppendFormat("{0}{1}", NamedPipe_LtfsExe, drive_letter);

            LogReport.Send(60102, String.Format("pipeName={0}", pipeName.ToString()));
            NamedPipe np = new NamedPipe(pipeName.ToString());

            if (np.OpenClient())
            {
                // Send Message
                if (!SendNamedPipeMessage(np, REQUEST_MODE.Unmount, REQUEST_PURPOSE.Error))
                {
                    np.Close();
                    return;
                }

                // Get Message
                string errMessage = "";
                // The error text is filled on a server FAIL reply but goes unused, since this
                // method returns nothing.
                if (!ReceiveNamedPipeReply(np, ref errMessage))
                {
                    np.Close();
                    return;
                }

                np.Close();
            }
        }

        /************************************
         * Send messages to Driver
         ************************************/
        private bool SendNamedPipeMessage(NamedPipe np, REQUEST_MODE mode, REQUEST_PURPOSE purpose)
        {
            // Builds the request, serialises it into a byte array of exactly the marshalled struct
            // size, and sends that many bytes.
            LTFS_EXE_MESSAGE msg = new LTFS_EXE_MESSAGE(mode, false, purpose);

            // malloc
            int msgSize = Marshal.SizeOf(typeof(LTFS_EXE_MESSAGE));
            IntPtr ptr = Marshal.AllocHGlobal(msgSize);

            try
            {
                // create byte array from message
                byte[] arrBytes = new byte[msgSize];
                // The byte array is pinned so StructureToPtr can write the struct directly into
                // its memory without the garbage collector moving it.
                GCHandle gc = GCHandle.Alloc(arrBytes, GCHandleType.Pinned);
                Marshal.StructureToPtr(msg, gc.AddrOfPinnedObject(), false);
                // The handle is released right after copying; the array stays valid as ordinary
                // managed data for the send.
                gc.Free();

                // send
                if (!np.SendMessage(arrBytes, msgSize))
                {
                    // A false from SendMessage is returned without logging here; the caller logs
                    // the send failure.
                    return false;
                }
            }
            catch (Exception e)
            {
                // Marshalling or pipe exceptions are logged with their message and turned into a
                // false return, so callers only see the boolean.
                LogReport.Send(60127, e.Message);
                return false;
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }

            return true;
        }

        /************************************
         * Receive messages from Driver
         ************************************/
        private bool ReceiveNamedPipeReply(NamedPipe np, ref string errMessage)
        {
            // get reply message
            try
            {
                // Reads exactly one reply-sized block; a short or failed read returns false before
                // any decoding.
                int msgSize = Marshal.SizeOf(typeof(LTFS_REPLY));
                byte[] arrBytes = new byte[msgSize];

                if (!(np.ReceiveMessage(ref arrBytes, msgSize)))
                {
                    return false;
                }

                // Pins the received bytes and copies them into a managed LTFS_REPLY using the same
                // sequential, unpadded layout.
                GCHandle gc = GCHandle.Alloc(arrBytes, GCHandleType.Pinned);
                LTFS_REPLY reply = (LTFS_REPLY)Marshal.PtrToStructure(gc.AddrOfPinnedObject(), typeof(LTFS_REPLY));
                gc.Free();

                // A FAIL reply becomes false with errMessage set; the reply's other fields are not
                // used on this path.
                if (reply.ret == LTFS_REPLY_CODE.FAIL)
                {
                    // Text is the numeric error in brackets followed by its lookup text, for
                    // example "[4318] " followed by what Misc.GetErrorMessage returns for 4318.
                    errMessage = String.Format("[{0}] {1}", reply.err.ToString(), Misc.GetErrorMessage(reply.err));
                    LogReport.Send(60128, errMessage);
                    return false;
                }
            }
            catch (Exception e)
            {
                LogReport.Send(60127, e.Message);
                return false;
            }

            return true;
        }

        /************************************
         * Receive messages from Driver and Get Path (device name)
         ************************************/
        private bool ReceiveNamedPipeReplyGetDevname(NamedPipe np, ref string errMessage, ref string devname, ref bool in_use)
        {
            // get reply message
            try
            {
                // Same read and decode as ReceiveNamedPipeReply, extended to extract the device
                // name on success and a busy flag on failure.
                int msgSize = Marshal.SizeOf(typeof(LTFS_REPLY));
                byte[] arrBytes = new byte[msgSize];

                if (!(np.ReceiveMessage(ref arrBytes, msgSize)))
                {
                    return false;
                }

                GCHandle gc = GCHandle.Alloc(arrBytes, GCHandleType.Pinned);
                LTFS_REPLY reply = (LTFS_REPLY)Marshal.PtrToStructure(gc.AddrOfPinnedObject(), typeof(LTFS_REPLY));
                gc.Free();

                if (reply.ret == LTFS_REPLY_CODE.FAIL)
                {
                    errMessage = String.Format("[{0}] {1}", reply.err.ToString(), Misc.GetErrorMessage(reply.err));
                    LogReport.Send(60128, errMessage);
                    // Logs the open and I/O counts alongside the error so a refused unmount can be
                    // traced to outstanding handles or I/O.
                    LogReport.Send(60101, String.Format("err={0}, opencount={1}, iocount={2}", reply.err.ToString(), reply.opencount.ToString(), reply.iocount.ToString()));

                    // Only ERROR_MEDIA_NOT_AVAILABLE can set in_use; every other error leaves it
                    // false and still returns false.
                    switch (reply.err)
                    {
                        case ERROR_MEDIA_NOT_AVAILABLE:
                            // For example, err 4318 with opencount 1 and iocount 0 sets in_use to
                            // true, while err 4318 with both counts 0 leaves it false.
                            if ((reply.opencount != 0) || (reply.iocount != 0))
                            {
                                in_use = true;
                            }
                            break;

                        default:
                            break;
                    }

                    return false;
                }

                // return Path=devname
                StringBuilder strbld = new StringBuilder();
                // Copies characters up to the first NUL, or all LEN_DEVNAME characters if none is
                // present; a leading NUL yields an empty name.
                for (int idx = 0; idx < LEN_DEVNAME; idx++)
                {
                    if (reply.devname[idx] == '\0')
                    {
                        break;
                    }

                    strbld.Append(reply.devname[idx]);
                }
                // devname is assigned only on a successful reply, so on failure it keeps the
                // caller's value, which is empty when called from UnmountMedia.
                devname = strbld.ToString();
            }
            catch (Exception e)
            {
                LogReport.Send(60127, e.Message);
                return false;
            }

            return true;
        }

    }
}
