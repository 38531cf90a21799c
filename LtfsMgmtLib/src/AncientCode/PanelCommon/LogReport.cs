using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LtfsMgmtLib.AncientCode.PanelCommon
{
    /// <summary>
    /// ログメッセージのクラスです。
    /// </summary>
    public class LogReport
    {
        #region private_member
        /// <summary>
        /// メッセージコードに対応したメッセージの構造体です。
        /// </summary>
        public struct MESSAGE_MAP
        {
            public MESSAGE_MAP(int _id, string _msg, ltfs_log_levels _type)
            {
                id = _id;
                msg = _msg;
                type = _type;
            }

            /// <summary>
            /// メッセージコードです。
            /// </summary>
            public int id;

            /// <summary>
            /// メッセージの書式です。
            /// </summary>
            public string msg;

            /// <summary>
            /// メッセージの種類です。
            /// </summary>
            public ltfs_log_levels type;
        }

        /// <summary>
        /// ログメッセージのレベルです。
        /// </summary>
        public enum ltfs_log_levels
        {
            Error = 0,
            Warning = 1,
            Information = 2,
            Debug = 3,
            Trace = 4,
            FullTrace = 5,
            Special = 100
        }

        public class EVENT_LOG : IComparable
        {
            public int CompareTo(Object obj)
            {
                EVENT_LOG s = this;
                EVENT_LOG o = (EVENT_LOG)obj;

                return s.time.CompareTo(o.time);
            }

            /// <summary>
            /// メッセージのレベルです。
            /// </summary>
            public string level;

            /// <summary>
            /// メッセージが出力された時刻です。
            /// </summary>
            public string time;

            /// <summary>
            /// メッセージの番号です。
            /// </summary>
            public int ID;

            /// <summary>
            /// メッセージです。
            /// </summary>
            public string message;

            public EVENT_LOG()
            {
            }
        }

        /// <summary>
        /// メールスロットに送るログメッセージの構造体です。
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LTFS_LOG_MESSAGE
        {
            /// <summary>
            /// メッセージが出力された時刻です。
            /// </summary>
            public Misc.SYSTEMTIME time;

            /// <summary>
            /// メッセージを送ったプロセスの番号です。
            /// </summary>
            public int proc_id;

            /// <summary>
            /// メッセージを送ったスレッドの番号です。
            /// </summary>
            public int thread_id;

            /// <summary>
            /// メッセージのレベルです。
            /// </summary>
            public ltfs_log_levels level;

            /// <summary>
            /// メッセージの番号です。
            /// </summary>
            public int msg_id;

            /// <summary>
            /// メッセージ本文です。
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MESSAGE_CONTEXT_SIZE)]
            public byte[] message;
        }

        /// <summary>
        /// メッセージ本文のバイト数です。
        /// </summary>
        public const int MESSAGE_CONTEXT_SIZE = 300;

        /// <summary>
        /// ログメッセージ構造体のサイズです。
        /// </summary>
        public const uint SIZE_LTFS_LOG_MESSAGE = 332;

        /// <summary>
        /// ログファイルの最大ファイルサイズです。
        /// </summary>
        private const int MaxFileSize = 10000000; /* 10M byte */

        /// <summary>
        /// ログを送るメールスロットの名前です。
        /// </summary>
        private const string MailSlotName  = "\\\\.\\mailslot\\IBM\\LinearTapeFileSystem\\log_trace";

        private const string MutexInternalLogFile = "LinearTapeFileSystem_InternalLogFile";
        private const string MutexLogFile         = "Global\\LinearTapeFileSystem_LogFile";

        /// <summary>
        /// ログファイルの名前です。
        /// </summary>
        static private string LogFile_Name;

        /// <summary>
        /// 内部用ログファイルの名前です。
        /// </summary>
        static private string InternalLogFile_Name;

        /// <summary>
        /// メッセージコードとメッセージの対応表です。
        /// </summary>
        static private MESSAGE_MAP[] MessageMap;

        /// <summary>
        /// ログ送信用のメールスロットです。
        /// </summary>
        static private Mailslot ms;
        #endregion

        #region エラーコード
        static LogReport()
        {
            // マッピングメッセージ
            MessageMap = new MESSAGE_MAP[]
            {
                new MESSAGE_MAP( 60101, "{0}", ltfs_log_levels.Error), // LTFS60101E. CLI internal error (%1)
                new MESSAGE_MAP( 60102, "{0}", ltfs_log_levels.Information), // LTFS60102I. CLI internal log (%1)
                new MESSAGE_MAP( 60103, "{0}", ltfs_log_levels.Debug), // LTFS60103D. CLI internal debug log (%1)
                new MESSAGE_MAP( 60110, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60110, ltfs_log_levels.Error), // LTFS60110E. Cannot use a cartridge specified by the command.
                new MESSAGE_MAP( 60111, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60111, ltfs_log_levels.Error), // LTFS60111E. Recent medium error was occurred when writing cache to tape.
                new MESSAGE_MAP( 60112, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60111, ltfs_log_levels.Error), // LTFS60112E. Write failed (medium may be write protected or may reach end of medium)
                new MESSAGE_MAP( 60113, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60113, ltfs_log_levels.Error), // LTFS60113E. ANSI-AACS drive is required. SCSI MODE SENSE command failed.
                new MESSAGE_MAP( 60114, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60114, ltfs_log_levels.Error), // LTFS60114E. Tape drive is required to be CUoD mode 0.
                new MESSAGE_MAP( 60115, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60115, ltfs_log_levels.Error), // LTFS60115E. Unsupported tape drive device.
                new MESSAGE_MAP( 60116, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60116, ltfs_log_levels.Error), // LTFS60116E. Failed to initialize key manager component.
                new MESSAGE_MAP( 60120, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60120, ltfs_log_levels.Error), // LTFS60120E. Write error 
                new MESSAGE_MAP( 60125, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60125, ltfs_log_levels.Error), // LTFS60125E. ANSI-AACS legacy tape drive found, but no decryption keys available.
                new MESSAGE_MAP( 60126, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60126, ltfs_log_levels.Error), // LTFS60126E. No decryption keys available for this volume.
                new MESSAGE_MAP( 60127, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60127, ltfs_log_levels.Error), // LTFS60127E. No encryption volume must be loaded when load volume command.
                new MESSAGE_MAP( 60128, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60128, ltfs_log_levels.Error), // LTFS60128E. Unknown error.
                new MESSAGE_MAP( 60130, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60130, ltfs_log_levels.Error), // LTFS60130E. Failed to get lamp information. An unexpected return value is received from tape drive.
                new MESSAGE_MAP( 60131, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60131, ltfs_log_levels.Error), // LTFS60131E. Maximum number of volume specification is over. Specification of up to __ volumes is supported.
                new MESSAGE_MAP( 60132, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60132, ltfs_log_levels.Error), // LTFS60132E. An error sense is received in TEST UNIT READY command.
                new MESSAGE_MAP( 60135, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60135, ltfs_log_levels.Error), // LTFS60135E. Rewrite failed because newly assigned previous generation could not be located.
                new MESSAGE_MAP( 60136, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60136, ltfs_log_levels.Error), // LTFS60136E. Rewrite failed because the assigned previous generation could not be located.
                new MESSAGE_MAP( 60137, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60137, ltfs_log_levels.Error), // LTFS60137E. Rewrite failed because the assigned index is not correct.
                new MESSAGE_MAP( 60150, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60150, ltfs_log_levels.Error), // LTFS60150E. Tape drive firmware cannot support 92000KB blocksize. Please upgrade your tape drive firmware.
                new MESSAGE_MAP( 60151, "{0}{1}", ltfs_log_levels.Special), // LTFS60151D. %1: %2
                new MESSAGE_MAP( 60152, "{0}{1}", ltfs_log_levels.Special), // LTFS60152I. %1: %2
                new MESSAGE_MAP( 60155, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60155, ltfs_log_levels.Error), // LTFS60155E. Cartridge Memory device may not be installed or working correctly.
                new MESSAGE_MAP( 60160, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60160, ltfs_log_levels.Error), // LTFS60160E. Currently device can not be used for exchange right now.
                new MESSAGE_MAP( 60165, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60165, ltfs_log_levels.Error), // LTFS60165E. Failed to get Library-Driveserial pairs. Library cannot connect with all Driveswhich are defined in configuration.
                new MESSAGE_MAP( 60166, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60166, ltfs_log_levels.Error), // LTFS60166E. Failed to checkout volume list. Specified volume not exist in library
                new MESSAGE_MAP( 60170, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60170, ltfs_log_levels.Error), // LTFS60170E. Cartridge specified by the command does not exist
                new MESSAGE_MAP( 60171, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60171, ltfs_log_levels.Error), // LTFS60171E. Tape cartridge specified by the command cannot be mounted.
                new MESSAGE_MAP( 60172, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60172, ltfs_log_levels.Error), // LTFS60172E. A cartridge specified by the command cannot be used on this format version.
                new MESSAGE_MAP( 60173, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60173, ltfs_log_levels.Error), // LTFS60173E. Cartridge specified by the command is used in other drive.
                new MESSAGE_MAP( 60174, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60174, ltfs_log_levels.Error), // LTFS60174E. Vacant cell for auto eject was not found.
                new MESSAGE_MAP( 60180, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60180, ltfs_log_levels.Error), // LTFS60180E. MAM header version is unknown.
                new MESSAGE_MAP( 60181, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60181, ltfs_log_levels.Error), // LTFS60181E. Failed to get MAM information. An unexpected return value is received from tape drive.
                new MESSAGE_MAP( 60182, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60182, ltfs_log_levels.Error), // LTFS60182E. Failed to set MAM information. An unexpected return value (sense code) is received from tape drive.
                new MESSAGE_MAP( 60190, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60190, ltfs_log_levels.Error), // LTFS60190E. Failed to write Index
                new MESSAGE_MAP( 60191, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60191, ltfs_log_levels.Error), // LTFS60191E. Cannot format a normal tape (on this format version)
                new MESSAGE_MAP( 60192, LtfsMgmtLib.AncientCode.PanelCommon.Properties.Resources.LogReport_MessageMap_60192, ltfs_log_levels.Error)
            };

            ms = null;
            LogFile_Name = RegistryAccess.GetLogFileName();
            int i = LogFile_Name.LastIndexOf('.');
            string suffix = LogFile_Name.Substring(0, i);
            InternalLogFile_Name = String.Format("{0}.txt", suffix);
        }

        /// <summary>
        /// ログをメールスロットに出力します
        /// </summary>
        /// <param name="id">エラーコードです</param>
        /// <param name="message">エラーメッセージです</param>
        /// <param name="level">エラーレベルです</param>
        public static void SendLog(int id, string message, ltfs_log_levels level, bool flgSplitIfOverflow = true)
        {
            // 300バイトを超えるメッセージは分割する
            Encoding utf8     = Encoding.UTF8;
            Encoder  encoder  = utf8.GetEncoder();
            var      list     = new System.Collections.Generic.List<byte[]>();
            char[]   chars    = message.ToCharArray();
            int      charsize = chars.Length;
            bool    completed = false;
            int charsUsed, bytesUsed;

            charsUsed = 0;
            bytesUsed = 0;
            int offset = 0;
            while (!completed)
            {
                byte[] v = new byte[MESSAGE_CONTEXT_SIZE];
                encoder.Convert(chars, offset, charsize - offset, v, 0, 
                    MESSAGE_CONTEXT_SIZE, false, out charsUsed, out bytesUsed, out completed);
                for (int i = bytesUsed; i < MESSAGE_CONTEXT_SIZE; i++)
                {
                    v[i] = 0x00;
                }
                list.Add(v);
                if(!flgSplitIfOverflow)
                {
                    break;
                }
                offset += charsUsed;
            }
            encoder.Convert(chars, 0, 0, new byte[10], 0, 10, true, out charsUsed, out bytesUsed, out completed); // flush

            foreach (var v in list)
            {
                LTFS_LOG_MESSAGE log_message = new LTFS_LOG_MESSAGE();
                Misc.GetLocalTime(ref log_message.time);
                log_message.proc_id = System.Diagnostics.Process.GetCurrentProcess().Id;
                log_message.thread_id = System.Threading.Thread.CurrentThread.ManagedThreadId;
                log_message.thread_id = AppDomain.GetCurrentThreadId();
                log_message.msg_id = id;
                log_message.level = level;
                log_message.message = new byte[MESSAGE_CONTEXT_SIZE];
                int j;
                for (j = 0; j < v.Length; j++)
                {
                    if (MESSAGE_CONTEXT_SIZE <= j)
                    {
                        break; // ユーザが入力した長い文字のために特例的に２つ目のメールスロットを使った場合の配列外参照の回避
                    }
                    log_message.message[j] = v[j];
                }
                for (; j < MESSAGE_CONTEXT_SIZE; j++)
                {
                    log_message.message[j] = 0;
                }

                if (ms == null)
                {
                    ms = new Mailslot(LogReport.MailSlotName);
                }
                ms.WriteLog(log_message);
            }
        }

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

            SendLog(60100, id.ToString(), ltfs_log_levels.Error); // LTFS60100E. Unknown internal error
        }

        /// <summary>
        ///  マッピングを行います、ユーザの入力したエラーメッセージの%1を上手くマッピングできます
        /// </summary>
        /// <param name="id">エラーコードです</param>
        /// <param name="arg1">エラーメッセージです</param>
        public static void Send(int id, string arg1)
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

            SendLog(60100, id.ToString(), ltfs_log_levels.Error); // LTFS60100E. Unknown internal error
        }
        /// <summary>
        ///  マッピングを行います、メッセージの%1と%2に引数を当てはめて送信します
        /// </summary>
        /// <param name="id">エラーコードです</param>
        /// <param name="arg1">エラーの名称です</param>
        /// <param name="arg2">エラーの内容です</param>
        public static void Send(int id, string arg1, string arg2)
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

            SendLog(60100, id.ToString(), ltfs_log_levels.Error); // LTFS60100E. Unknown internal error
        }
        #endregion

        #region internal_log
        /// <summary>
        /// 内部用ログファイルを出力します。
        /// </summary>
        /// <param name="message"></param>
        public static void WriteInternalLogFile(String message)
        {
            System.Security.Principal.SecurityIdentifier worldSid = 
                new System.Security.Principal.SecurityIdentifier(
                    System.Security.Principal.WellKnownSidType.WorldSid, null);
            System.Security.AccessControl.MutexSecurity securrityPolicy = 
                new System.Security.AccessControl.MutexSecurity();
            securrityPolicy.AddAccessRule(new System.Security.AccessControl.MutexAccessRule(worldSid,
                System.Security.AccessControl.MutexRights.FullControl, 
                System.Security.AccessControl.AccessControlType.Allow));

            bool createdNew;
            System.Threading.Mutex mutex = 
                new System.Threading.Mutex(false, MutexLogFile, out createdNew, securrityPolicy);

            try
            {
                mutex.WaitOne();

                if (System.IO.File.Exists(InternalLogFile_Name))
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(InternalLogFile_Name);
                    if (fi.Length > MaxFileSize)
                    {
                        System.IO.File.Delete(InternalLogFile_Name);
                    }
                }
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(InternalLogFile_Name, true))
                {
                    writer.WriteLine(message);
                }
            }
            catch
            {
                // do nothing
            }
            finally
            {
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }
        /// <summary>
        /// 最新の内部用ログファイルを読み込みます。
        /// </summary>
        /// <param name="drive_letter"></param>
        /// <param name="alEventLog"></param>
        public static void ReadRecentLogFile(string drive_letter, ref System.Collections.ArrayList alEventLog)
        {
            // ログファイルアクセス排他用のmutex
            // 「指定のMutexが存在していなければ生成するのでここではfalse」
            System.Threading.Mutex mutex = new System.Threading.Mutex(false, MutexLogFile);
            try
            {
                mutex.WaitOne();
                int num_log = RegistryAccess.GetNumRecentEventLogs();
                String[] log_levels = RegistryAccess.GetRecentLogLevel();

                ReadLogFile(drive_letter, ref alEventLog, LogFile_Name, log_levels);

                if (alEventLog.Count < num_log)      // 指定されたログ件数を満たしていない時は
                {                                   // バックアップログファイルの読み込みと
                    System.Collections.ArrayList log_fall_back = new System.Collections.ArrayList();

                    ReadLogFile(drive_letter, ref log_fall_back, String.Format("{0}0", LogFile_Name), log_levels);
                    alEventLog.InsertRange(0, log_fall_back);
                }
                if (alEventLog.Count > num_log)      // 指定されたログ件数を満たしてしまった場合、
                {
                    alEventLog.RemoveRange(0, alEventLog.Count - num_log);
                }
            }
            catch
            {
                // do nothing
            }
            finally
            {
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }
        /// <summary>
        /// ログファイルを読み込み引数に設定してます
        /// </summary>
        /// <param name="drive_letter"></param>
        /// <param name="alEventLog"></param>
        /// <param name="log_file_name"></param>
        /// <param name="log_levels"></param>
        public static void ReadLogFile(string drive_letter, ref System.Collections.ArrayList alEventLog, String log_file_name, String[] log_levels)
        {
            try
            {
                using (System.IO.StreamReader reader = new System.IO.StreamReader(log_file_name))
                {
                    String[] stringSeparators = new String[] { "\",\"", "\"" };
                    String[] split;
                    String readLine;

                    while ((readLine = reader.ReadLine()) != null)
                    {
                        split = readLine.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);
                        if (split.Length == 7 && (split[5].CompareTo(drive_letter) == 0))
                        {
                            foreach (String log_level in log_levels)
                            {
                                if (split[1].CompareTo(log_level) == 0)
                                {
                                    EVENT_LOG add_log = new EVENT_LOG();
                                    add_log.ID    = Convert.ToInt32( split[0] );
                                    add_log.level = split[1];
                                    add_log.time  = split[2];
                                    add_log.message = split[6];
                                    alEventLog.Add(add_log);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // do nothing
            }
        }
        #endregion
    }
}
