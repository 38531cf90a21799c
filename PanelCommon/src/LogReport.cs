/*
 * Sends log records to a local mailslot, appends lines to a private text file, and reads recent
 * entries back from a quoted, comma-separated log file. Each Send overload looks its id up in
 * MessageMap, formats the template with its arguments and passes the text and level to SendLog.
 * SendLog packs them into a fixed 332-byte LTFS_LOG_MESSAGE and writes it through a Mailslot
 * opened on first use. The static constructor derives both file names from the registry before any
 * member runs. Writes to the text file and reads of the log file are each serialized by a named
 * mutex.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Collections;
using System.Threading;

namespace PanelCommon
{
    public class LogReport
    {
        private const Int32 MESSAGE_CONTEXT_SIZE = 300;
        /// <summary>
        /// 332 is the 300 message bytes plus 32 header bytes: 16 come from the four 4-byte fields
        /// and 16 are left for time.
        /// </summary>
        public const UInt32 SIZE_LTFS_LOG_MESSAGE = 332;

        private const string MailSlotName = "\\\\.\\mailslot\\IBM\\LinearTapeFileSystem\\log_trace";
        /// <summary>
        /// The size is checked only before a write, so the file can pass 10 MB by one line before
        /// it is deleted.
        /// </summary>
        private const Int32 MaxFileSize = 10000000; // 10MB
        private const string MutexInternalLogFile = "LinearTapeFileSystem_InternalLogFile";
        /// <summary>
        /// The Global\ prefix puts this mutex in the namespace shared by all sessions, while
        /// MutexInternalLogFile, which has no prefix, is shared only within one session.
        /// </summary>
        private const string MutexLogFile = @"Global\LinearTapeFileSystem_LogFile";

        private static string LogFile_Name;
        private static string InternalLogFile_Name;

        /// <summary>
        /// Pack = 1 removes padding, so the fields lie back to back with no gaps.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LTFS_LOG_MESSAGE
        {
            public Misc.SYSTEMTIME time;
            public Int32 proc_id;
            public Int32 thread_id;
            /// <summary>
            /// Enum fields are marshalled as 4-byte ints.
            /// </summary>
            public ltfs_log_levels level;
            public Int32 msg_id;
            /// <summary>
            /// ByValArray embeds exactly 300 bytes inline, so the array must be that long before
            /// marshalling.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=MESSAGE_CONTEXT_SIZE)]
            public byte[] message;
        }

        public enum ltfs_log_levels
        {
            Error = 0,
            Warning,
            Information,
            Debug,
            Trace,
            /// <summary>
            /// Special is used by ids 60151 and 60152, whose templates join two arguments.
            /// </summary>
            Special = 100,
        }

        public struct MESSAGE_MAP
        {
            public int id;
            public String msg;
            public ltfs_log_levels type;

            public MESSAGE_MAP(int _id, String _msg, ltfs_log_levels _type)
            {
                id = _id;
                msg = _msg;
                type = _type;
            }
        }

        /// <summary>
        /// The table is searched front to back and the first matching id wins; each msg is a
        /// composite format string filled by the Send overloads.
        /// </summary>
        private static MESSAGE_MAP[] MessageMap = 
        {
                   new MESSAGE_MAP(60100, Properties.Resources.LogReport_MessageMap_60100, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60101, "{0}", ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60102, "{0}", ltfs_log_levels.Information)
                  ,new MESSAGE_MAP(60103, "{0}", ltfs_log_levels.Debug)
                  ,new MESSAGE_MAP(60110, Properties.Resources.LogReport_MessageMap_60110, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60111, Properties.Resources.LogReport_MessageMap_60111, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60112, Properties.Resources.LogReport_MessageMap_60111, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60113, Properties.Resources.LogReport_MessageMap_60113, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60114, Properties.Resources.LogReport_MessageMap_60114, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60115, Properties.Resources.LogReport_MessageMap_60115, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60116, Properties.Resources.LogReport_MessageMap_60116, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60120, Properties.Resources.LogReport_MessageMap_60120, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60125, Properties.Resources.LogReport_MessageMap_60125, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60126, Properties.Resources.LogReport_MessageMap_60126, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60127, Properties.Resources.LogReport_MessageMap_60127, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60128, Properties.Resources.LogReport_MessageMap_60128, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60130, Properties.Resources.LogReport_MessageMap_60130, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60131, Properties.Resources.LogReport_MessageMap_60131, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60132, Properties.Resources.LogReport_MessageMap_60132, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60135, Properties.Resources.LogReport_MessageMap_60135, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60136, Properties.Resources.LogReport_MessageMap_60136, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60137, Properties.Resources.LogReport_MessageMap_60137, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60150, Properties.Resources.LogReport_MessageMap_60150, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60151, "{0}{1}", ltfs_log_levels.Special)
                  ,new MESSAGE_MAP(60152, "{0}{1}", ltfs_log_levels.Special)
                  ,new MESSAGE_MAP(60155, Properties.Resources.LogReport_MessageMap_60155, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60160, Properties.Resources.LogReport_MessageMap_60160, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60165, Properties.Resources.LogReport_MessageMap_60165, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60166, Properties.Resources.LogReport_MessageMap_60166, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60170, Properties.Resources.LogReport_MessageMap_60170, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60171, Properties.Resources.LogReport_MessageMap_60171, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60172, Properties.Resources.LogReport_MessageMap_60172, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60173, Properties.Resources.LogReport_MessageMap_60173, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60174, Properties.Resources.LogReport_MessageMap_60174, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60180, Properties.Resources.LogReport_MessageMap_60180, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60181, Properties.Resources.LogReport_MessageMap_60181, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60182, Properties.Resources.LogReport_MessageMap_60182, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60190, Properties.Resources.LogReport_MessageMap_60190, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60191, Properties.Resources.LogReport_MessageMap_60191, ltfs_log_levels.Error)
                  ,new MESSAGE_MAP(60192, Properties.Resources.LogReport_MessageMap_60192, ltfs_log_levels.Error)
                 };

        /// <summary>
        /// Created by the first SendLog and reused by every later one.
        /// </summary>
        private static Mailslot ms = null;

        static LogReport()
        {
            LogFile_Name = RegistryAccess.GetLogFileName();
            // Example: "C:\logs\trace.csv" gives "C:\logs\trace.txt", and a name with no dot just
            // gets ".txt" appended.
            var extIndex = LogFile_Name.LastIndexOf('.');
            var baseName = (extIndex < 0) ? LogFile_Name : LogFile_Name.Substring(0, extIndex);
            InternalLogFile_Name = string.Format("{0}.txt", baseName);
        }

        private static void SendLog(Int32 id, String message, ltfs_log_levels level)
        {
            LTFS_LOG_MESSAGE packet = new LTFS_LOG_MESSAGE();
            Misc.GetLocalTime(ref packet.time);
            packet.proc_id = System.Diagnostics.Process.GetCurrentProcess().Id;
            // This is the managed thread id, not the operating-system thread id.
            packet.thread_id = Thread.CurrentThread.ManagedThreadId;
            packet.msg_id = id;
            packet.level = level;
            packet.message = new byte[MESSAGE_CONTEXT_SIZE];
            byte[] bytes;
            // Cutting to 300 characters does not bound the byte count, because UTF-8 can yield
            // more bytes; 300 two-byte characters give 600, and the copy loop below keeps only the
            // first 300 bytes.
            if (message.Length > MESSAGE_CONTEXT_SIZE)
            {
                bytes = System.Text.Encoding.UTF8.GetBytes(message.Substring(0, MESSAGE_CONTEXT_SIZE));
            }
            else
            {
                bytes = System.Text.Encoding.UTF8.GetBytes(message);
            }
            int n = 0;
            for (; n < bytes.Length && n < MESSAGE_CONTEXT_SIZE; n++)
            {
                packet.message[n] = bytes[n];
            }
            // Bytes past the text are zero, so a shorter message ends at its first zero byte.
            for (; n < MESSAGE_CONTEXT_SIZE; n++)
            {
                packet.message[n] = (byte)0;
            }

            if (ms == null)
            {
                ms = new Mailslot(MailSlotName);
            }
            ms.WriteLog(packet);
        }

        /// <summary>
        /// The mapped text is sent unformatted. An id missing from MessageMap is reported as error
        /// 60100 with the id's digits as the message; e.g. Send(12345) sends "12345".
        /// </summary>
        public static void Send(int id)
        {
            foreach (MESSAGE_MAP map in MessageMap)
            {
                if (id == map.id)
                {
                    SendLog(id, map.msg, map.type);
                    return;
                }
            }
            SendLog(60100, id.ToString(), ltfs_log_levels.Error);
        }

        /// <summary>
        /// AppendFormat throws FormatException if the template refers to {1} or higher, so ids
        /// 60151 and 60152 need the two-argument overload; the exception is not caught here.
        /// </summary>
        public static void Send(int id, String arg1)
        {
            foreach (MESSAGE_MAP map in MessageMap)
            {
                if (id == map.id)
                {
                    StringBuilder message = new StringBuilder();
                    message.AppendFormat(map.msg, arg1);
                    SendLog(id, message.ToString(), map.type);
                    return;
                }
            }
            SendLog(60100, id.ToString(), ltfs_log_levels.Error);
        }


        public static void Send(int id, String arg1, String arg2)
        {
            foreach (MESSAGE_MAP map in MessageMap)
            {
                if (id == map.id)
                {
                    StringBuilder message = new StringBuilder();
                    message.AppendFormat(map.msg, arg1, arg2);
                    SendLog(id, message.ToString(), map.type);
                    return;
                }
            }
            SendLog(60100, id.ToString(), ltfs_log_levels.Error);
        }

        /// <summary>
        /// Appends one line under a per-session named mutex. When the file is over MaxFileSize it
        /// is deleted first, and the StreamWriter in append mode starts a new one. Any I/O error is
        /// swallowed, so a failed write is silent.
        /// </summary>
        public static void WriteInternalLogFile(string message)
        {
            Mutex mtx = new Mutex(false, MutexInternalLogFile);
            try
            {
                mtx.WaitOne();
                if (File.Exists(InternalLogFile_Name))
                {
                    FileInfo fi = new FileInfo(InternalLogFile_Name);
                    if (fi.Length > MaxFileSize)
                    {
                        File.Delete(InternalLogFile_Name);
                    }
                }
                using (StreamWriter sw = new StreamWriter(InternalLogFile_Name, true))
                {
                    sw.WriteLine(message);
                }
            }
            catch
            {
            }
            finally
            {
                mtx.ReleaseMutex();
                mtx.Close();
            }
        }

        public class EVENT_LOG : IComparable
        {
            public String level;
            public String time;
            public Int32 ID;
            public String message;

            /// <summary>
            /// Order follows String.CompareTo on the time text, so sorting is chronological only
            /// when timestamps are written in a fixed-width form with the largest unit first. An
            /// argument that is not an EVENT_LOG throws InvalidCastException.
            /// </summary>
            public Int32 CompareTo(object obj)
            {
                EVENT_LOG other = (EVENT_LOG)obj;
                return time.CompareTo(other.time);
            }
        }
        /// <summary>
        /// Fills alEventLog with at most GetNumRecentEventLogs entries for one drive, in file
        /// order, with entries from the previous file placed ahead of the current file's. Entries
        /// already in the list are kept and counted. Example: the limit is 50 and the list starts
        /// empty; the current file yields 30, the previous file yields 40, which are prepended to
        /// make 70, and the first 20 are then removed, leaving 50.
        /// </summary>
        public static void ReadRecentLogFile(string drive_letter, ref ArrayList alEventLog)
        {
            MutexSecurity security = new MutexSecurity();
            // The Everyone SID with full control lets processes under other accounts open the same
            // global mutex; the security applies only when this call creates the mutex.
            MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                                        MutexRights.FullControl, AccessControlType.Allow );
            security.AddAccessRule(rule);
            bool createdNew;
            Mutex mtx = new Mutex(false,  MutexLogFile, out createdNew, security);
            try
            {
                mtx.WaitOne();
                int numRecentLog = RegistryAccess.GetNumRecentEventLogs();
                string[] recent_log_levels = RegistryAccess.GetRecentLogLevel();

                ReadLogFile(drive_letter, ref alEventLog, LogFile_Name, recent_log_levels);

                if (alEventLog.Count < numRecentLog)
                {
                    ArrayList alTmp = new ArrayList();
                    // The previous file is the log file name with "0" appended, e.g. "trace.csv0".
                    ReadLogFile(drive_letter, ref alTmp, String.Format("{0}0", LogFile_Name), recent_log_levels);
                    alEventLog.InsertRange(0, alTmp);
                }
                if (alEventLog.Count > numRecentLog)
                {
                    // Removes entries from the front, which drops the oldest in file order.
                    alEventLog.RemoveRange(0, alEventLog.Count - numRecentLog);
                }
            }
            catch
            {
            }
            finally
            {
                mtx.ReleaseMutex();
                mtx.Close();
            }
        }

        /// <summary>
        /// Parses each line of log_file_name as quoted fields joined by "," and adds the matching
        /// ones to alEventLog. Splitting on both separators with empty entries removed turns a line
        /// shaped like "1","Error","t","a","b","E","msg" into seven items: id, level, time, two
        /// ignored fields, drive and message. A line with an empty field or a quote inside a field
        /// gives a different count and is skipped. Any exception, such as a missing file or a
        /// non-numeric id, stops reading silently and keeps the entries already added.
        /// </summary>
        public static void ReadLogFile(string drive_letter, ref ArrayList alEventLog, string log_file_name, string[] log_levels)
        {
            try
            {
                string[] separator = { "\",\"", "\""};
                using (StreamReader sr = new StreamReader(log_file_name))
                {
                    String line;
                    string[] line_items;

                    while ((line = sr.ReadLine()) != null)
                    {
                        line_items = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        if (line_items.Length == 7 && line_items[5].CompareTo(drive_letter) == 0)
                        {
                            // A line is kept only if its level equals one of log_levels exactly;
                            // the break prevents a second add when a level is listed twice.
                            foreach (var level in log_levels)
                            {
                                if (line_items[1].CompareTo(level) == 0)
                                {
                                    EVENT_LOG log = new EVENT_LOG();
                                    log.ID = Convert.ToInt32(line_items[0]);
                                    log.level = line_items[1];
                                    log.time = line_items[2];
                                    log.message = line_items[6];
                                    alEventLog.Add(log);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
