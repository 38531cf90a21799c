/*
 * Stand-ins for the two host programs the panel library (PanelCommon) talks to:
 *   LtfsLogStandIn.exe     the log service: reads the log records LogReport sends to the
 *                          log_trace mailslot and appends them to the log file the registry names
 *                          ("id","level","time","process","thread","drive letter","message"), the
 *                          lines LogReport.ReadRecentLogFile reads back. A record goes under the
 *                          drive letter its process was announced for by message 60151 (letter
 *                          and process id), until 60152 ends it. Records above the registry's
 *                          log level are left out.
 *   LtfsNoticeStandIn.exe  the receiver of the panels' notices: records each notice sent to the
 *                          NoticeReceiver and ConfigThread\wait pipes in $LTFS_STANDIN_DIR/notices
 *                          and on its output, answers the close request (4) with 0 and ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using PanelCommon;

namespace LtfsStandIn
{
    public static class CPanelHosts
    {
        private const string sm_strLogSlot = @"\\.\mailslot\IBM\LinearTapeFileSystem\log_trace";
        private const string sm_strNoticeReceiver = @"\\.\pipe\IBM\LinearTapeFileSystem\NoticeReceiver";
        private const string sm_strConfigWait = @"\\.\pipe\IBM\LinearTapeFileSystem\ConfigThread\wait";
        private const int START_OF_DRIVE_WORK = 60151, END_OF_DRIVE_WORK = 60152;

        [DllImport("libwin32stub.so")]
        private static extern IntPtr CreateMailslot(string strName, uint nMaxMessageSize, int nReadTimeout, int nSecurity);

        [DllImport("libwin32stub.so")]
        private static extern bool ReadFile(IntPtr hFile, byte[] abyBuffer, uint nToRead, out uint nRead, IntPtr pOverlapped);

        //------------------------------------------------------------
        // log service
        //------------------------------------------------------------
        public static int RunLog(string[] astrArgs)
        {
            string strLogFile = RegistryAccess.GetLogFileName();
            IntPtr hSlot = CreateMailslot(sm_strLogSlot, 0, -1, 0);
            if (strLogFile == "" || hSlot == new IntPtr(-1))
            {
                Console.Error.WriteLine("No log file name in the registry, or the log mailslot is taken.");
                return 1;
            }
            int nLogFileLevel;
            RegistryAccess.GetMaxLogLevel(out nLogFileLevel);
            Console.WriteLine("Writing the log records to {0}", strLogFile);
            var roLetters = new Dictionary<int, string>();
            byte[] abyRecord = new byte[LogReport.SIZE_LTFS_LOG_MESSAGE];
            uint nRead;
            while (ReadFile(hSlot, abyRecord, (uint)abyRecord.Length, out nRead, IntPtr.Zero))
            {
                if (nRead != abyRecord.Length)
                {
                    continue;
                }
                Func<int, int> Field = nOffset => BitConverter.ToInt32(abyRecord, nOffset);
                Func<int, int> TimePart = nIndex => BitConverter.ToUInt16(abyRecord, nIndex * 2);
                int nProcess = Field(16), nLevel = Field(24), nId = Field(28);
                string strMessage = Encoding.UTF8.GetString(abyRecord, 32, 300).TrimEnd('\0');
                int nAnnounced;
                if (nId == START_OF_DRIVE_WORK && strMessage.Length > 1 && int.TryParse(strMessage.Substring(1), out nAnnounced))
                {
                    roLetters[nAnnounced] = strMessage.Substring(0, 1);
                }
                else if (nId == END_OF_DRIVE_WORK && strMessage.Length > 1 && int.TryParse(strMessage.Substring(1), out nAnnounced))
                {
                    roLetters.Remove(nAnnounced);
                }
                else if (nLevel <= nLogFileLevel)
                {
                    string strLetter;
                    roLetters.TryGetValue(nProcess, out strLetter);
                    File.AppendAllText(strLogFile, string.Format("\"{0}\",\"{1}\",\"{2:0000}/{3:00}/{4:00} {5:00}:{6:00}:{7:00}.{8:000}\",\"{9}\",\"{10}\",\"{11}\",\"{12}\"\n",
                        nId, (LogReport.ltfs_log_levels)nLevel, TimePart(0), TimePart(1), TimePart(3), TimePart(4), TimePart(5), TimePart(6), TimePart(7),
                        nProcess, Field(20), strLetter, strMessage.Replace('"', '\'')));      // the reader ends a field at any quote
                }
            }
            return 0;
        }

        //------------------------------------------------------------
        // notice receiver
        //------------------------------------------------------------
        public static int RunNotice(string[] astrArgs)
        {
            string strRecord = Path.Combine(CState.Dir, "notices");
            object roRecordLock = new object();
            Action<string> Record = strLine =>
            {
                lock (roRecordLock)
                {
                    File.AppendAllText(strRecord, strLine + "\n");
                    Console.WriteLine(strLine);
                }
            };
            var roReceiver = new Thread(() => Serve(sm_strNoticeReceiver, roPipe =>
            {
                Record("NoticeReceiver: " + string.Join(" ", new StreamReader(roPipe).ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)));
                return true;
            })) { IsBackground = true };
            roReceiver.Start();
            Serve(sm_strConfigWait, roPipe =>
            {
                var roReader = new StreamReader(roPipe);
                string strRequest = roReader.ReadLine();
                Record("ConfigThread\\wait: " + strRequest);
                if (strRequest != "4")
                {
                    return true;
                }
                var roWriter = new StreamWriter(roPipe);
                roWriter.WriteLine("0");
                roWriter.Flush();
                roReader.ReadToEnd();       // until the sender has read the answer and closed
                return false;
            });
            return 0;
        }

        /// <summary>
        /// Serves a pipe until dlgHandle returns false; the next instance listens before a
        /// connection is handled, so a sender that comes meanwhile waits for it.
        /// </summary>
        private static void Serve(string strName, Func<NamedPipeServerStream, bool> dlgHandle)
        {
            var roPipe = new NamedPipeServerStream(strName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
            while (true)
            {
                roPipe.WaitForConnection();
                var roNext = new NamedPipeServerStream(strName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                using (roPipe)
                {
                    if (!dlgHandle(roPipe))
                    {
                        roNext.Dispose();
                        return;
                    }
                }
                roPipe = roNext;
            }
        }
    }
}
