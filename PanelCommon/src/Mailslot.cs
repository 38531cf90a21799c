using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace PanelCommon
{
    /// <summary>
    /// Class for Mailslot interface.
    /// </summary>
    class Mailslot
    {
        public const int MAILSLOT_WAIT_FOREVER = -1;
        public const int MAILSLOT_NO_MESSAGE = -1;
        public const int INVALID_HANDLE_VALUE = -1;
        public const int ERROR_PIPE_BUSY = 231;
        private const uint maxMessageSize = 1024;
        private string slotName;
        private FileStream fsSlot;      // the mailslot ReadMailslot created; kept, so messages wait in it between reads

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern SafeFileHandle CreateMailslot(string lpName, uint nMaxMessageSize, Int32 lReadTimeout, Int32 lpSecurityAttributes);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetMailslotInfo(IntPtr hMailslot, IntPtr lpMaxMessageSize, [Out] out uint lpNextSize, [Out] out uint lpMessageCount, IntPtr lpReadTimeout);

        // A flag that specifies the level of access to the file and to allow specifies how the file can be shared.
        public enum DesiredAccess : uint
        {
            GENERIC_READ = 0x80000000,
            GENERIC_WRITE = 0x40000000,
            GENERIC_EXECUTE = 0x02000000,
        }

        // FILE_SHARE for share mode in opening file
        public enum SharedMode : uint
        {
            FILE_SHARED_READ = 0x00000001,
            FILE_SHARED_WRITE = 0x00000002,
            FILE_SHARED_DELETE = 0x00000004,
        }

        // CREATE_NEW: Create new file. Error, if file exist.
        // CREATE_ALWAYS: Create new file. Always create new file even if file exist.
        // CREATE_OPEN_EXISTING : Open the file. Error if file not present.
        // OPEN_ALWAYS : Open the file if exist, else create new file.
        // OPEN_TRUNCATE_EXISTING : Open the file and make its size zero.
        public enum CreationDeisposition : uint
        {
            CREATE_NEW = 1,
            CREATE_ALWAYS = 2,
            OPEN_EXISTING = 3,
            OPEN_ALWAYS = 4,
            TRUNCATE_EXISTING = 5
        }

        public enum FlagsAndAttributes : uint
        {
            FILE_ATTRIBUTE_ARCHIVE = 32,
            FILE_ATTRIBUTE_NORMAL = 128,
        }
        /// <summary>
        /// Create a file.
        /// </summary>
        /// <param name="lpFileName">name of file.</param>
        /// <param name="dwDesiredAccess">Access mode.</param>
        /// <param name="dwShareMode">Share mode.</param>
        /// <param name="lpSecurityAttributes">Pointer to security structure.</param>
        /// <param name="dwCreationDisposition">How to create.</param>
        /// <param name="dwFlagsAndAttributes">File attributes.</param>
        /// <param name="hTemplateFile">Handle to file with attributes to copy. </param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern SafeFileHandle CreateFile(string lpFileName, DesiredAccess dwDesiredAccess, SharedMode dwShareMode, IntPtr lpSecurityAttributes, CreationDeisposition dwCreationDisposition, FlagsAndAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Boolean FlushFileBuffers(IntPtr hNamePipe);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WriteFile(SafeFileHandle hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, [In] ref System.Threading.NativeOverlapped lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public unsafe static extern bool ReadFile(SafeFileHandle hFile, void* lpBuffer, uint nNumberOfBytesToRead, uint* lpNumberOfBytesRead, int lpOverlapped);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool CloseHandle(SafeFileHandle hObject);

        // Constructor
        public Mailslot(string strSlot)
        {
            slotName = strSlot;
        }

        //=========================================================
        // Function Name	: WriteMailslot
        // Parameter	: string strMessage                       (write data)
        // Return Value     : None
        // Description      : Writes the specified string to the mailslot.
        //=========================================================
        public void WriteMailslot(string strMessage)
        {
            SafeFileHandle hSlot = null;

            try //Write to the Mailslot
            {
                hSlot = CreateFile(slotName, DesiredAccess.GENERIC_WRITE, SharedMode.FILE_SHARED_READ, IntPtr.Zero, CreationDeisposition.OPEN_EXISTING, FlagsAndAttributes.FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
                if (hSlot.IsInvalid)
                {
                    string err = NamedPipe.FormatMessage(Marshal.GetLastWin32Error());
                    LogReport.WriteInternalLogFile(String.Format("WriteMailslot: Invalid Handle - {0}", err));
                    return;
                }
                using (FileStream fs = new FileStream(hSlot, FileAccess.Write))
                {
                    byte[] msg = Encoding.Default.GetBytes(strMessage);
                    fs.Write(msg, 0, msg.Length);
                }
            }
            catch (Exception e)
            {
                LogReport.WriteInternalLogFile(String.Format("WriteMailslot: {0} - {1}", slotName, e.Message));
                return;
            }
            return;
        }

        //=========================================================
        // Function Name	: ReadMailslot
        // Parameter	: None
        // Return Value	: string (read data)
        // Description	: Reads any message waiting in the mailslot, and returns the message.
        //=========================================================
        public string ReadMailslot()
        {
            string strMessage = String.Empty;
            SafeFileHandle hSlot = null;

            try //Read from the Mailslot
            {
                if (fsSlot == null)
                {
                    hSlot = CreateMailslot(slotName, maxMessageSize, Mailslot.MAILSLOT_WAIT_FOREVER, 0);
                    if (hSlot.IsInvalid)
                    {
                        string err = NamedPipe.FormatMessage(Marshal.GetLastWin32Error());
                        LogReport.WriteInternalLogFile(String.Format("ReadMailslot: Invalid Handle - {0}", err));
                        return strMessage;
                    }
                    fsSlot = new FileStream(hSlot, FileAccess.Read);
                }
                byte[] buffer = new byte[maxMessageSize];
                int cbRead = fsSlot.Read(buffer, 0, buffer.Length);
                strMessage = Encoding.Default.GetString(buffer, 0, cbRead);
            }
            catch (Exception e)
            {
                LogReport.WriteInternalLogFile(String.Format("ReadMailslot: {0} - {1}", slotName, e.Message));
            }
            finally
            {
                if (hSlot != null && !hSlot.IsClosed && fsSlot == null)
                {
                    CloseHandle(hSlot);
                }
            }

            return strMessage;
        }

        public void WriteLog(LogReport.LTFS_LOG_MESSAGE log_message)
        {
            SafeFileHandle hSlot = null;
            try         //Write to the Mailslot
            {
                hSlot = CreateFile(slotName, DesiredAccess.GENERIC_WRITE, SharedMode.FILE_SHARED_READ, IntPtr.Zero, CreationDeisposition.OPEN_EXISTING, FlagsAndAttributes.FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
                if (hSlot.IsInvalid)
                {
                    string err = NamedPipe.FormatMessage(Marshal.GetLastWin32Error());
                    LogReport.WriteInternalLogFile(String.Format("WriteLog: Invalid Handle - {0}", err));
                    return;
                }

                uint messageSize = (uint)Marshal.SizeOf(typeof(LogReport.LTFS_LOG_MESSAGE));
                if (LogReport.SIZE_LTFS_LOG_MESSAGE != messageSize)
                {
                    LogReport.WriteInternalLogFile(String.Format("WriteLog: Invalid log_message size {0}, {1}", messageSize, LogReport.SIZE_LTFS_LOG_MESSAGE));
                    return;
                }

                uint nNumberOfWriteByte;
                byte[] buffer = new Byte[messageSize];
                GCHandle pinBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                Marshal.StructureToPtr(log_message, pinBuffer.AddrOfPinnedObject(), false);
                System.Threading.NativeOverlapped overlap = new NativeOverlapped();

                if (!WriteFile(hSlot, buffer, messageSize, out nNumberOfWriteByte, ref overlap))
                {
                    pinBuffer.Free();
                    string err = NamedPipe.FormatMessage(Marshal.GetLastWin32Error());
                    LogReport.WriteInternalLogFile(String.Format("WriteLog: WriteFile error - {0}", err));
                    return;
                }
                pinBuffer.Free();
            }
            catch (Exception e)
            {
                LogReport.WriteInternalLogFile(String.Format("WriteLog: {0} - {1}", log_message.message, e.Message));
                return;
            }
            finally
            {
                if (hSlot != null)
                {
                    hSlot.Close();
                }
            }
        }
    }
}
