/*
 * Sends control requests to a per-drive server process over a named pipe and reads back its status
 * reply. Each public request method builds the pipe name by appending the drive letter to a fixed
 * prefix and opens a client connection with a timeout. It then calls SendNamedPipeMessage followed
 * by ReceiveNamedPipeReply, and closes the pipe once it has been opened. Requests and replies
 * travel as packed sequential structs converted to and from raw bytes through Marshal, so their
 * field order and sizes fix the bytes on the wire. No state is kept between calls; each request
 * creates its own NamedPipe instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using NamedPipe = PanelCommon.NamedPipe;

namespace LtfsMgmtLib.AncientCode.LtfsManager
{
    /// <summary>
    /// LTFS_No5_20130530: add for NamedPipe communication with LtfsExe
    /// </summary>
    class LtfsExeMessage
    {
        /// <summary>
        /// Drive letters are appended directly after the trailing backslash, so drive letter L
        /// addresses the pipe named by this prefix followed by L.
        /// </summary>
        private const string NamedPipe_LtfsExe = @"\\.\pipe\IBM\LinearTapeFileSystem\";
        private const int PIPE_TIMEOUT = 5000;

        /// <summary>
        /// Only FAIL is treated as an error by ReceiveNamedPipeReply; any other value in a reply,
        /// listed here or not, counts as success.
        /// </summary>
        enum LTFS_REPLY_CODE
        {
            /// <summary>
            /// Successful termination.
            /// </summary>
            SUCCESS = 0,
            /// <summary>
            /// Unsuccessful termination.
            /// </summary>
            FAIL = -1
        } ;

        enum MEDIA_MODE
        {
            /// <summary>
            /// Empty.
            /// </summary>
            Empty,
            /// <summary>
            /// Non LTFS format.
            /// </summary>
            NonLTFS,
            /// <summary>
            /// LTFS format.
            /// </summary>
            LTFS,
            /// <summary>
            /// Ejecting thread is working.
            /// </summary>
            Ejecting,
            /// <summary>
            /// Formating thread is working.
            /// </summary>
            Formatting,
            /// <summary>
            /// Checking thread is working.
            /// </summary>
            Checking,
            /// <summary>
            /// Mounting thread in ROLLBACK is working
            /// </summary>
            Rollbacking,
            /// <summary>
            /// Unmounted by request from LTFSMGR
            /// </summary>
            Unmounted
        };

        /// <summary>
        /// Numbering starts at 1, so Mount, Unmount, Terminate and Query marshal as the integers 1
        /// to 4; reordering the members or changing the start value changes what the receiver is
        /// sent.
        /// </summary>
        enum REQUEST_MODE
        {
            Mount = 1,
            Unmount,
            Terminate,
            Query
        } ;

        /// <summary>
        /// Also starts at 1: Format is 1 and NotSpecial is 7, which is the purpose every request in
        /// this class sends.
        /// </summary>
        enum REQUEST_PURPOSE
        {
            Format = 1,
            Check,
            Rollback,
            Eject,
            Ejected,
            Error,
            NotSpecial
        } ;

        /// <summary>
        /// With Pack = 1 and default marshaling, each enum becomes a 4-byte integer and the bool a
        /// 4-byte Win32 BOOL, so Marshal.SizeOf yields 12 bytes and SendNamedPipeMessage writes
        /// exactly that many; field order here is the order of bytes sent.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LTFS_EXE_MESSAGE
        {
            REQUEST_MODE mode;
            bool force;
            REQUEST_PURPOSE purpose;

            public LTFS_EXE_MESSAGE(REQUEST_MODE _mode, bool _force, REQUEST_PURPOSE _purpose)
            {
                mode = _mode;
                force = _force;
                purpose = _purpose;
            }
        };

        /// <summary>
        /// The reply is laid out as five 4-byte integers (ret, mode, iocount, opencount, err)
        /// followed by two inline character arrays of 65 and 37 elements; ByValArray keeps the
        /// arrays inside the struct, so Marshal.SizeOf gives the whole byte count that
        /// ReceiveNamedPipeReply reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LTFS_REPLY
        {
            /// <summary>
            /// The following member shows the status of Reply back
            /// </summary>
            public LTFS_REPLY_CODE ret;
            public MEDIA_MODE mode;
            public UInt32 iocount;
            public UInt32 opencount;
            UInt32 err;
            /// <summary>
            /// Kernel Device Name for MTDEVICE Ioctl
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 65)]
            public char[] devname;
            /// <summary>
            /// Media's Barcode
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 37)]
            public char[] uuid;
        };

        /// <summary>
        /// Send Terminate to LtfsExe which is waiting on the Named Pipe
        /// </summary>
        public bool TerminateDrive(string drive_letter, bool isForced=true, int nTimeout=10)
        {
	        bool	result = false;
	        bool	OpenClient = false;
	        string	pipeName;

	        pipeName = String.Format( "{0}{1}",
					          NamedPipe_LtfsExe,
					          drive_letter);

	        NamedPipe np = new NamedPipe (pipeName);

	        // The assignment inside the condition records whether the connection opened, so Close
	        // runs afterwards only for an opened pipe, whether or not the request succeeded.
	        if (OpenClient = np.OpenClient(nTimeout))
	        {
		        /*
		         *  Step 3: Send out the Terminate Request (Force)
		         */ 
		        if( SendNamedPipeMessage(np, REQUEST_MODE.Terminate,
									          REQUEST_PURPOSE.NotSpecial, isForced) == true
		        &&  ReceiveNamedPipeReply(np) == true)
		        {
			        result = true;
		        }  	        
	        }

	        if (OpenClient) np.Close();
	        return result;
        }

        /// <summary>
        /// Issue Mount command to ltfs.exe
        /// </summary>
        /// <param name="nTimeout">Pipe connection timeout in sec</param>
        public bool MountMedia(string drive_letter, int nTimeout=10)
        {
            // Same name form as TerminateDrive, UnmountMedia and IsAvailable build: prefix
            // followed by the drive letter.
            StringBuilder sbPipeName = new StringBuilder();
            sbPipeName.AppendFormat("{0}{1}", NamedPipe_LtfsExe, drive_letter);

            ACLogThread.ServiceWriteEntry((int)ErrorCode.MESSAGE_OCCURRED, new object[1] { "pipeName=" + sbPipeName.ToString() });

            NamedPipe np = new NamedPipe(sbPipeName.ToString());

            // Every failure after the pipe opens closes it before returning false; a connection
            // that never opened returns false without calling Close.
            if (np.OpenClient(nTimeout))
            {
                /*
                 *  Step 3: Send out the Mount Request (Force)
                 */
                if (SendNamedPipeMessage(np, REQUEST_MODE.Mount, REQUEST_PURPOSE.NotSpecial) == false)
                {
                    np.Close();
                    return false;
                }

                if (ReceiveNamedPipeReply(np) == false)
                {
                    np.Close();
                    return false;
                }

                np.Close();
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Issue Unmount command to ltfs.exe
        /// </summary>
        public bool UnmountMedia(string drive_letter)
        {
            StringBuilder sbPipeName = new StringBuilder();
            sbPipeName.AppendFormat("{0}{1}", NamedPipe_LtfsExe, drive_letter);

            ACLogThread.ServiceWriteEntry((int)ErrorCode.MESSAGE_OCCURRED, new object[1] { "pipeName=" + sbPipeName.ToString() });

            NamedPipe np = new NamedPipe(sbPipeName.ToString());

            // Unlike MountMedia, the connection timeout here is fixed at 10 instead of coming from
            // a parameter.
            if (np.OpenClient(10))
            {
                /*
                 *  Step 3: Send out the UnMount Request (Force)
                 */
                if (SendNamedPipeMessage(np, REQUEST_MODE.Unmount, REQUEST_PURPOSE.NotSpecial) == false)
                {
                    np.Close();
                    return false;
                }

                if (ReceiveNamedPipeReply(np) == false)
                {
                    np.Close();
                    return false;
                }

                np.Close();
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Anything sent to ltfs.exe uses this function
        /// </summary>
        bool SendNamedPipeMessage(NamedPipe np,
                                         REQUEST_MODE  mode,
                                         REQUEST_PURPOSE purpose,
                                         bool isForced = true)
        {
            // isForced goes into the force field; MountMedia and UnmountMedia leave it at its
            // default of true.
            LTFS_EXE_MESSAGE message	        = new LTFS_EXE_MESSAGE(mode, isForced, purpose);
            // The size comes from the marshaled layout, not the managed struct, so the byte count
            // matches what StructureToPtr writes.
            int              send_message_size  = Marshal.SizeOf(typeof(LTFS_EXE_MESSAGE));
	        IntPtr	         ucMarshalIn        = Marshal.AllocHGlobal(send_message_size);

	        try
	        {
                byte[] bytesend = new byte[send_message_size];
                // The byte array is pinned so its address stays fixed while StructureToPtr copies
                // the struct into it; the handle is freed before sending because the bytes are
                // already in the array.
                System.Runtime.InteropServices.GCHandle pinnedPacket = System.Runtime.InteropServices.GCHandle.Alloc(bytesend, System.Runtime.InteropServices.GCHandleType.Pinned);

                System.Runtime.InteropServices.Marshal.StructureToPtr(message, pinnedPacket.AddrOfPinnedObject(), false);

                pinnedPacket.Free();

		        // The whole packed buffer goes out in one SendMessage call; a false return gives
		        // false, and any exception is logged and also gives false.
		        if( np.SendMessage(bytesend, send_message_size) == false)
		        {
			        return false;
		        }
	        }
	        catch (Exception e)
	        {
                ACLogThread.ServiceWriteEntry((int)ErrorCode.MESSAGE_EXCEPTION, new object[1] { e.Message });
                return false;
	        }
	        finally
	        {
		        if (ucMarshalIn != IntPtr.Zero)
		        {
			        Marshal.FreeHGlobal(ucMarshalIn);
		        }
	        }

	        return true;
        }

        /// <summary>
        /// Anything receieved from ltfsexe Reply is processed by this method
        /// </summary>
        bool ReceiveNamedPipeReply(NamedPipe np)
        {
	        bool result = false;
	        int receive_message_size;

            try
	        {
                // The buffer length equals the marshaled reply size, so exactly that many bytes
                // are requested from the pipe.
                receive_message_size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(LTFS_REPLY));
                ACLogThread.ServiceWriteEntry((int)ErrorCode.MESSAGE_OCCURRED, new object[1] { string.Format("Waiting to receive Named Pipe Reply {0}", receive_message_size) });
		        byte[] receive_message_bytes = new byte[receive_message_size];
                if (np.ReceiveMessage(ref receive_message_bytes, receive_message_size) == false)
                {
                    return false;
                }
                //need to convert marshalled C structures to C#
                System.Runtime.InteropServices.GCHandle pinnedPacket = System.Runtime.InteropServices.GCHandle.Alloc(receive_message_bytes, System.Runtime.InteropServices.GCHandleType.Pinned);
                LTFS_REPLY received_message = (LTFS_REPLY)System.Runtime.InteropServices.Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(LTFS_REPLY));
                pinnedPacket.Free();
                // Success depends only on ret differing from FAIL; the media mode, counts and
                // names in the reply are decoded but not checked here. A FAIL reply is logged as
                // an error before returning false.
                if (!(result = (received_message.ret != LTFS_REPLY_CODE.FAIL)))
                {
                    ACLogThread.ServiceWriteEntry((int)ErrorCode.MESSAGE_ERROR, new object[1] { Properties.Resources.LtfsExeMessage_NamedPipeReply });
                }
            }
	        catch (Exception e)
	        {
                ACLogThread.ServiceWriteEntry((int)ErrorCode.MESSAGE_EXCEPTION , new object[1]{ e.Message });
                result = false;
	        }
	        return result;
        }

        /// <summary>
        /// Just Checks if named pipe is available
        /// </summary>
        public static bool IsAvailable(string drive_letter)
        {
            // Static and side-effect free on the far end: it builds the same pipe name and only
            // probes it through NamedPipe.IsAvailable, sending no request.
            string pipeName = String.Format("{0}{1}",
                                    NamedPipe_LtfsExe,
                                    drive_letter);

            bool result = NamedPipe.IsAvailable(pipeName);

            return result;
        }
    }
}
