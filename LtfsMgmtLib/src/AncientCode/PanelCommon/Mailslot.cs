/*
 * Exchanges messages through a Windows mailslot using kernel32 calls. WriteMailslot and WriteLog
 * open the slot named in the constructor as an existing file on every call and close it
 * afterwards, so they succeed only once the slot has been created, which ReadMailslot does on its
 * first call. WriteMailslot sends a string encoded with the system default code page, and WriteLog
 * sends a LogReport.LTFS_LOG_MESSAGE as raw struct bytes. Errors go to LogReport's internal log
 * file rather than being thrown, and ReadMailslot then returns an empty string.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using NamedPipe = PanelCommon.NamedPipe;

namespace LtfsMgmtLib.AncientCode.PanelCommon
{
	internal class Mailslot
	{
		/// <summary>
		/// Serves both as the largest message the slot accepts and as the size of the read buffer,
		/// so any message the slot admits fits in one buffer.
		/// </summary>
		const uint maxMessageSize = 1024;
		/// <summary>
		/// The unchecked cast stores the all-ones pattern as -1. Passed as the read timeout, it
		/// makes each ReadMailslot call block until a message arrives.
		/// </summary>
		public const int MAILSLOT_WAIT_FOREVER = unchecked((int)0xFFFFFFFF);
		public const int MAILSLOT_NO_MESSAGE = unchecked((int)0xFFFFFFFF);
		public const int INVALID_HANDLE_VALUE = unchecked((int)0xFFFFFFFF);
		private string slotName;
		private FileStream fsSlot;	// the mailslot ReadMailslot created; kept, so messages wait in it between reads

		public Mailslot(string strSlot)
		{
			this.slotName = strSlot;
		}

		public enum DesiredAccess : uint
		{
			GENERIC_READ = 0x80000000,
			GENERIC_WRITE = 0x40000000,
			GENERIC_EXECUTE = 0x02000000,
		}

		public enum SharedMode : uint
		{
			FILE_SHARED_READ = 0x00000001,
			FILE_SHARED_WRITE = 0x00000002,
			FILE_SHARED_DELETE = 0x00000004,
		}

		public enum CreationDeisposition : uint
		{
			CREATE_NEW = 1,
			CREATE_ALWAYS = 2,
			OPEN_EXISTING = 3,
			OPEN_ALWAYS = 4,
			TRUNCATE_EXISTING = 5,
		}

		public enum FlagsAndAttributes : uint
		{
			FILE_ATTRIBUTE_ARCHIVE = 0x00000020,
			FILE_ATTRIBUTE_NORMAL = 0x00000080,
		}

		public const int ERROR_PIPE_BUSY = 231;

		/// <summary>
		/// lReadTimeout is in milliseconds. lpSecurityAttributes is declared as an int, and
		/// ReadMailslot passes 0 so that no security descriptor is given.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern SafeFileHandle CreateMailslot(string lpName, uint nMaxMessageSize, int lReadTimeout, int lpSecurityAttributes);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool GetMailslotInfo(IntPtr hMailslot, IntPtr lpMaxMessageSize, out uint lpNextSize, out uint lpMessageCount, IntPtr lpReadTimeout);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern SafeFileHandle CreateFile(string lpFileName, DesiredAccess dwDesiredAccess, SharedMode dwShareMode, IntPtr lpSecurityAttributes, CreationDeisposition dwCreationDisposition, FlagsAndAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool FlushFileBuffers(IntPtr hNamePipe);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool WriteFile(SafeFileHandle hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, [In()] ref NativeOverlapped lpOverlapped);

		[DllImport("kernel32.dll", SetLastError = true)]
		public unsafe static extern bool ReadFile(SafeFileHandle hFile, void* lpBuffer, uint nNumberOfBytesToRead, uint* lpNumberOfBytesRead, int lpOverlapped);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(SafeFileHandle hObject);

		public void WriteMailslot(string strMessage)
		{
			SafeFileHandle fileHandle = null;

			try
			{
				// OPEN_EXISTING makes this fail, rather than create a file, when the slot does not
				// exist yet.
				fileHandle = CreateFile(
					this.slotName,
					DesiredAccess.GENERIC_WRITE,
					SharedMode.FILE_SHARED_READ,
					IntPtr.Zero,
					CreationDeisposition.OPEN_EXISTING,
					FlagsAndAttributes.FILE_ATTRIBUTE_NORMAL,
					IntPtr.Zero);

				// A failed open gives an invalid handle, not an exception, so it is tested here.
				// The Win32 error is read straight after the failing call, before another call can
				// replace it.
				if (fileHandle.IsInvalid)
				{
					string strErrorMessage = NamedPipe.FormatMessage(Marshal.GetLastWin32Error());
					LogReport.WriteInternalLogFile(string.Format("WriteMailslot: Invalid Handle - {0}", strErrorMessage));
					return;
				}
				// The whole message goes out in a single write. Disposing the stream also closes
				// fileHandle, because the stream wraps that handle.
				using (FileStream fs = new FileStream(fileHandle, FileAccess.Write))
				{
					byte[] messageBytes = Encoding.Default.GetBytes(strMessage);
					fs.Write(messageBytes, 0, messageBytes.Length);
				}
			}
			catch (Exception ex)
			{
				LogReport.WriteInternalLogFile(string.Format("WriteMailslot: {0} - {1}", this.slotName, ex.Message));
			}
		}

		public string ReadMailslot()
		{
			string message = string.Empty;
			SafeFileHandle fileHandle = null;

			try
			{
				// Only the first call, or a call after a failed creation, creates the slot; every
				// later call reuses fsSlot.
				if (this.fsSlot == null)
				{
					fileHandle = CreateMailslot(this.slotName, maxMessageSize, MAILSLOT_WAIT_FOREVER, 0);

					if (fileHandle.IsInvalid)
					{
						string strErrorMessage = NamedPipe.FormatMessage(Marshal.GetLastWin32Error());
						LogReport.WriteInternalLogFile(string.Format("ReadMailslot: Invalid Handle - {0}", strErrorMessage));
						return message;
					}

					this.fsSlot = new FileStream(fileHandle, FileAccess.Read);
				}

				byte[] buffer = new byte[maxMessageSize];
				int bytesRead = this.fsSlot.Read(buffer, 0, buffer.Length);
				// Only bytesRead bytes are decoded, so the unused tail of the 1024-byte buffer
				// never reaches the string.
				message = Encoding.Default.GetString(buffer, 0, bytesRead);
			}
			catch (Exception ex)
			{
				LogReport.WriteInternalLogFile(string.Format("ReadMailslot: {0} - {1}", this.slotName, ex.Message));
			}
			finally
			{
				// Closes the new handle only when it never got wrapped in fsSlot, as after an
				// invalid handle. Once fsSlot wraps the handle, the stream owns it, and on later
				// calls fileHandle stays null.
				if (fileHandle != null && !fileHandle.IsClosed && this.fsSlot == null)
				{
					CloseHandle(fileHandle);
				}
			}

			return message;
		}

		public void WriteLog(LogReport.LTFS_LOG_MESSAGE log_message)
		{
			SafeFileHandle fileHandle = null;

			try
			{
				fileHandle = CreateFile(
					this.slotName,
					DesiredAccess.GENERIC_WRITE,
					SharedMode.FILE_SHARED_READ,
					IntPtr.Zero,
					CreationDeisposition.OPEN_EXISTING,
					FlagsAndAttributes.FILE_ATTRIBUTE_NORMAL,
					IntPtr.Zero);

				if (fileHandle.IsInvalid)
				{
					string strErrorMessage = NamedPipe.FormatMessage(Marshal.GetLastWin32Error());
					LogReport.WriteInternalLogFile(string.Format("WriteLog: Invalid Handle - {0}", strErrorMessage));
					return;
				}

				// The record is written as raw struct bytes, so its marshalled size has to equal
				// LogReport.SIZE_LTFS_LOG_MESSAGE. On a mismatch nothing is sent.
				uint unBufferSize = (uint)Marshal.SizeOf(typeof(LtfsMgmtLib.AncientCode.PanelCommon.LogReport.LTFS_LOG_MESSAGE));

				if (LogReport.SIZE_LTFS_LOG_MESSAGE != unBufferSize)
				{
					LogReport.WriteInternalLogFile(string.Format("WriteLog: Invalid log_message size {0}, {1}", unBufferSize, LogReport.SIZE_LTFS_LOG_MESSAGE));
					return;
				}

				uint refWritten;
				
				// The byte array is pinned so that StructureToPtr can copy the struct into it in
				// place. The pin is freed on both the failure path and the success path below.
				byte[] Barray = new byte[unBufferSize];

				// Initialize unmanged memory to hold the array
				GCHandle Pin = GCHandle.Alloc(Barray, GCHandleType.Pinned);

				// Copy the struct to unmanaged memory
				Marshal.StructureToPtr(log_message, Pin.AddrOfPinnedObject(), false);

				NativeOverlapped refOverlap = new NativeOverlapped();

				if (!WriteFile(fileHandle, Barray, unBufferSize, out refWritten, ref refOverlap))
				{
					Pin.Free();
					string strErrorMessage = NamedPipe.FormatMessage(Marshal.GetLastWin32Error());
					LogReport.WriteInternalLogFile(string.Format("WriteLog: WriteFile error - {0}", strErrorMessage));

					return;
				}

				Pin.Free();
			}
			catch (Exception ex)
			{
				LogReport.WriteInternalLogFile(string.Format("WriteLog: {0} - {1}", log_message.message, ex.Message));
			}
			finally
			{
				if (fileHandle != null)
				{
					fileHandle.Close();
				}
			}
		}
	}
}
