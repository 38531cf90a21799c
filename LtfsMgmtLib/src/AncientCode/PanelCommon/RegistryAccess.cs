/*
 * Reads and writes configuration in the Windows registry through RegistryKey. One
 * HKEY_LOCAL_MACHINE root holds a per-drive device table and the log levels; a second holds tool
 * paths, panel settings, key-management values and versions; and HKEY_CLASSES_ROOT holds the http
 * open command. Each method opens its own key, works on it and closes it in a finally block, and
 * nothing is cached between calls. GetTapeVolumeInfo, GetDriveInfo, GetDriveState and
 * GetInconsistencyReason find a drive's DeviceN key through GetDeviceIndex, which scans up to
 * NumOfDevices. Registry errors are caught inside each method: the bool methods return false, and
 * the getters fall back to an empty string, zero, null or a fixed default.
 */
using System;
using System.Text;
using Microsoft.Win32;

namespace LtfsMgmtLib.AncientCode.PanelCommon
{
    public class RegistryAccess
    {
        /// <summary>
        /// Root for the device table and the log settings, opened under HKEY_LOCAL_MACHINE. The
        /// values for drive index N live in key_service\DeviceTable\DeviceN, for example Device0
        /// for index 0.
        /// </summary>
        private const String key_service = @"SYSTEM\CurrentControlSet\services\LtfsMgr";
        private const String subkey_device_table = "DeviceTable";
        private const String context_num_device = "NumOfDevices";
        private const String context_device = "Device";
        private const String context_host = "host";
        private const String context_bus = "bus";
        private const String context_target = "target";
        private const String context_lun = "lun";
        private const String context_volume_serial = "volume_serial";
        private const String context_volume_name = "volume_name";
        private const String context_uuid = "UUID";
        private const String context_used_space = "used_space";
        private const String context_free_space = "free_space";
        private const String context_capacity = "capacity";
        private const String context_drive_state = "drive_state";
        private const String context_drive_ID = "ID";
        private const String context_drive_serial = "DriveSerial";
        private const String context_drive_firmware = "DriveFirmware";
        private const String context_drive_letter = "drive_letter";
        private const String context_inconsistency_reason = "inconsistency_reason";

        private const String subkey_fsd = "FSD";
        private const String subkey_fsdusr = "usrfsdrv";
        /// <summary>
        /// Log holds the three level values that GetMaxLogLevel compares, and also the log file
        /// name.
        /// </summary>
        private const String subkey_log = "Log";
        private const String context_eventlog_level = "EventLogLevel";
        private const String context_logfile_level = "LogFileLevel";
        private const String context_logview_level = "LogViewLevel";
        private const String context_logfile_name = "LogFileName";

        /// <summary>
        /// Root for tool paths, panel settings, key-management values and versions, also under
        /// HKEY_LOCAL_MACHINE. OpenSubKey with only a name opens it read-only.
        /// </summary>
        private const String key_application = @"Software\IBM\LTFS";
        private const String context_kernel = "KernelModeFSD";
        private const String context_usr = "FilesystemFSD";
        /// <summary>
        /// Kmi holds the four values that GetKmiArg turns into -o options.
        /// </summary>
        private const String subkey_kmi = "Kmi";
        private const String context_kmi_dk = "KmiDk";
        private const String context_kmi_dk_for_format = "KmiDkForFormat";
        private const String context_kmi_dki = "KmiDki";
        private const String context_kmi_dki_for_format = "KmiDkiForFormat";

        private const String subkey_main = "Main";
        private const String context_ltfs_exe = "LtfsExe";
        private const String context_work_dir = "WorkDirectory";
        private const String context_backend = "Backend";
        private const String subkey_tool = "Tools";
        private const String subkey_lib = "Libraries";
        private const String context_drive_interface = "DriveInterface";
        /// <summary>
        /// Panels holds the tool executables with their argument prefixes and suffixes, as well as
        /// panel names and display settings.
        /// </summary>
        private const String subkey_panel = "Panels";
        private const String context_config_panel = "ConfigPanel";
        private const String context_media_presence = "MediaPresence";
        private const String context_login_user = "LoginUser";
        private const String context_format_exe = "FormatExe";
        private const String context_format_exe_arg_prefix = "FormatExeArgPrefix";
        private const String context_format_exe_arg_suffix = "FormatExeArgSuffix";
        private const String context_check_exe = "CheckExe";
        private const String context_check_exe_arg_prefix = "CheckExeArgPrefix";
        private const String context_check_exe_arg_suffix = "CheckExeArgSuffix";
        private const String context_check_panel = "CheckPanel";
        private const String context_rollback_panel = "RollbackPanel";
        private const String context_version_panel = "VersionPanel";
        private const String context_load_panel = "LoadPanel";
        private const String context_info_center = "InfoCenter";
        private const String context_block_size = "BlockSizeCandidate";
        private const String context_recent_logs = "NumRecentEventLogs";
        private const String context_recent_log_level = "RecentLogLevel";
        private const String subkey_version = "Version";
        private const String context_ltfs = "LTFS";
        private const String context_libltfs = "LibLTFS";
        private const String context_format = "Format";

        /// <summary>
        /// Read from HKEY_CLASSES_ROOT, not HKEY_LOCAL_MACHINE. The default value of this key holds
        /// the command that opens http links.
        /// </summary>
        private const String key_default_browser = @"http\shell\open\command";

        /// <summary>
        /// Reads one named value straight from DeviceTable, not from a DeviceN key. A missing value
        /// gives "" with true. When DeviceTable itself is missing, OpenSubKey returns null and the
        /// GetValue call throws, so the method returns false with buffer set to "". A value that is
        /// not a string fails the cast and ends the same way.
        /// </summary>
        public static bool ReadDeviceTable(string name, out string buffer)
        {
            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_service, subkey_device_table);

                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                buffer = ((string)rkey.GetValue(name, ""));

                // Each successful read is logged at GUI_INFO_COMMON with the full key path, the
                // name and the value.
                LogReport.Send(
                    MessageBasis.MessageId.GUI_INFO_COMMON,
                    String.Format("ReadDeviceTable: key={0}\\{1}, name={2}, value={3}", key_service, subkey_device_table, name, buffer));
            }
            catch (Exception excp)
            {
                String message = excp.Message;
                buffer = "";
                return false;
            }
            finally
            {
                if (rkey != null)                   
                    rkey.Close();
            }
            return true;
        }

        /// <summary>
        /// Convert.ToInt32 turns a missing value (null) into 0. An absent NumOfDevices therefore
        /// gives val 0 with true, and every scan built on it finds nothing. Only a missing key or a
        /// value that cannot be converted returns false.
        /// </summary>
        public static bool ReadNumOfDevices(out int val)
        {
            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_service, subkey_device_table);

                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                // A count stored as text such as "2" also converts. Text that is not a number
                // throws FormatException, and the method returns false.
                val = Convert.ToInt32(rkey.GetValue(context_num_device));

                LogReport.Send(
                    MessageBasis.MessageId.GUI_INFO_COMMON, 
                    String.Format("ReadNumOfDevices: {0}", val.ToString()));
            }
            catch (Exception excp)
            {
                String message = excp.Message;
                val = 0;
                return false;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return true;
        }

        /// <summary>
        /// Opens DeviceTable for writing without creating it. A missing key, or a process without
        /// write access to HKEY_LOCAL_MACHINE, makes the call fail and return false. The int is
        /// stored as a DWORD.
        /// </summary>
        public static bool WriteNumOfDevices(int val)
        {
            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_service, subkey_device_table);

                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString(), true);
                rkey.SetValue(context_num_device, val);

                LogReport.Send(
                    MessageBasis.MessageId.GUI_INFO_COMMON,
                    String.Format("WriteNumOfDevices: {0}", val.ToString()));
            }
            catch (Exception excp)
            {
                String message = excp.Message;
                val = 0;
                return false;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return true;
        }

        /// <summary>
        /// Reads the four address numbers and the drive letter of one DeviceN key. letter is
        /// created before the try, so it is assigned on every path, and it stays empty on failure,
        /// when all four numbers are set to -1. Absent number values convert to 0, not -1, so -1
        /// marks only a missing key or a value that cannot be converted.
        /// </summary>
        public static bool ReadDeviceX(int x, out int host, out int bus, out int target, out int lun,
            out StringBuilder letter)
        {
            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder(key_service);

            // For x = 3 the path becomes key_service\DeviceTable\Device3.
            sub_key.AppendFormat(@"\{0}\{1}{2}", subkey_device_table, context_device, x);
            letter = new StringBuilder();

            try
            {
                LogReport.Send(MessageBasis.MessageId.GUI_INFO_COMMON, sub_key.ToString());

                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                host = Convert.ToInt32(rkey.GetValue(context_host));
                bus = Convert.ToInt32(rkey.GetValue(context_bus));
                target = Convert.ToInt32(rkey.GetValue(context_target));
                lun = Convert.ToInt32(rkey.GetValue(context_lun));
                letter.Append(rkey.GetValue(context_drive_letter, "").ToString());
            }
            catch (Exception excp)
            {
                String message = excp.Message;
                host = -1;
                bus = -1;
                target = -1;
                lun = -1;
                return false;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return true;
        }

        /// <summary>
        /// CreateSubKey opens DeviceN for writing, creating it and any missing parents when absent,
        /// so this can add a new drive entry. NumOfDevices is not touched, so the scans see the new
        /// entry only once that count covers its index. A null letter makes SetValue throw, and
        /// false comes back after the four numbers have already been written.
        /// </summary>
        public static bool WriteDeviceX(int x, int host, int bus, int target, int lun, String letter)
        {
            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder(key_service);

            sub_key.AppendFormat(@"\{0}\{1}{2}", subkey_device_table, context_device, x);

            try
            {
                rkey = Registry.LocalMachine.CreateSubKey(sub_key.ToString());
                rkey.SetValue(context_host, host);
                rkey.SetValue(context_bus, bus);
                rkey.SetValue(context_target, target);
                rkey.SetValue(context_lun, lun);
                rkey.SetValue(context_drive_letter, letter);
            }
            catch (Exception excp)
            {
                String message = excp.Message;
                return false;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return true;
        }

        /// <summary>
        /// DeleteSubKeyTree removes DeviceN with all its values and subkeys. With this overload a
        /// missing key throws, so deleting an index that is already gone returns false.
        /// </summary>
        private static bool DeleteDeviceX(int x)
        {
            StringBuilder sub_key = new StringBuilder();
            sub_key.AppendFormat(@"{0}\{1}\{2}{3}", key_service, subkey_device_table, context_device, x);

            try
            {
                LogReport.Send(
                    MessageBasis.MessageId.GUI_INFO_COMMON,
                    String.Format("DeleteDeviceX: subkey={0}", sub_key.ToString()));

                Registry.LocalMachine.DeleteSubKeyTree(sub_key.ToString());
            }
            catch (Exception excp)
            {
                String message = excp.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes Device0 through Device(NumOfDevices-1) in order and stops at the first failure,
        /// which leaves the later keys in place. With NumOfDevices 3 and Device1 absent, Device0 is
        /// deleted, false is returned and Device2 remains. NumOfDevices itself is not changed.
        /// </summary>
        public static bool DeleteDeviceAll()
        {

            if (!ReadNumOfDevices(out int num)) 
                return false;

            for (int i = 0; i < num; i++)
                if (!DeleteDeviceX(i)) 
                    return false;

            return true;
        }

        /// <summary>
        /// Volume fields copied from a DeviceN key. ClearInfo gives the empty state that
        /// GetTapeVolumeInfo returns on any failure.
        /// </summary>
        public struct TAPE_VOLUME_INFO
        {
            public string volume_serial;
            public string volume_name;
            public string uuid;
            public UInt64 used_space;
            public UInt64 free_space;
            public UInt64 capacity;

            public void ClearInfo()
            {
                volume_serial = "";
                volume_name = "";
                uuid = "";
                used_space = 0;
                free_space = 0;
                capacity = 0;
            }
        }

        /// <summary>
        /// Finds the drive's index first, then reads all six values from that DeviceN key. The
        /// string fields call ToString on the raw value, so a missing value throws and clears the
        /// whole struct, not only that field. A negative stored number fails Convert.ToUInt64 and
        /// ends the same way.
        /// </summary>
        public static bool GetTapeVolumeInfo(String drive_letter, ref TAPE_VOLUME_INFO info)
        {
            if (!GetDeviceIndex(drive_letter, out int index))
            {
                info.ClearInfo();
                return false;
            }

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder(key_service);
            sub_key.AppendFormat(@"\{0}\{1}{2}", subkey_device_table, context_device, index);
            try
            {
                LogReport.Send(MessageBasis.MessageId.GUI_INFO_COMMON, sub_key.ToString());

                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                info.volume_serial = rkey.GetValue(context_volume_serial).ToString();
                info.volume_name = rkey.GetValue(context_volume_name).ToString();
                info.uuid = rkey.GetValue(context_uuid).ToString();
                info.used_space = Convert.ToUInt64(rkey.GetValue(context_used_space));
                info.free_space = Convert.ToUInt64(rkey.GetValue(context_free_space));
                info.capacity = Convert.ToUInt64(rkey.GetValue(context_capacity));
            }
            catch (Exception excp)
            {
                String message = excp.Message;
                info.ClearInfo();
                return false;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return true;
        }

        /// <summary>
        /// The numeric drive_state value maps to these members by position: RESET is 0 and MAX_ICON
        /// is 10.
        /// </summary>
        public enum DRIVE_STATE
        {
            RESET,
            NO_MEDIA,
            NO_LTFS_MEDIA,
            LTFS_MEDIA,
            LTFS_WRITE_PROTECTED,
            LTFS_READ_ONLY,
            LTFS_UNFORMATTED,
            LTFS_INCONSISTENT,
            MEDIA_LOADING,
            MEDIA_EJECTING,
            MAX_ICON
        }

        /// <summary>
        /// Filled by GetDriveInfo from the ID, DriveSerial and DriveFirmware values of a drive's
        /// key.
        /// </summary>
        public struct DRIVE_INFO
        {
            public string id;
            public string serial;
            public string firmware;
        }

        /// <summary>
        /// Unlike GetTapeVolumeInfo, this resets nothing on failure. The three strings are read
        /// with ToString, so a missing one throws and the method returns false. Fields read before
        /// that keep their new values, and the rest keep what the caller passed in.
        /// </summary>
        public static bool GetDriveInfo(String drive_letter, ref DRIVE_INFO info)
        {
            if (!GetDeviceIndex(drive_letter, out int index))
                return false;

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder(key_service);
            sub_key.AppendFormat(@"\{0}\{1}{2}", subkey_device_table, context_device, index);
            try
            {
                LogReport.Send(MessageBasis.MessageId.GUI_INFO_COMMON, sub_key.ToString());

                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                info.id = rkey.GetValue(context_drive_ID).ToString();
                info.serial = rkey.GetValue(context_drive_serial).ToString();
                info.firmware = rkey.GetValue(context_drive_firmware).ToString();

            }
            catch (Exception excp)
            {
                String message = excp.Message;
                return false;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return true;
        }

        /// <summary>
        /// Scans upward from Device0 and returns the first index whose drive_letter equals the
        /// argument under CompareTo. That comparison is culture-sensitive and case-sensitive, so
        /// "e:" does not match "E:". With NumOfDevices 2 and Device1 holding "F:", the argument
        /// "F:" gives 1. A Device key missing inside the range ends the scan with false; the scan
        /// does not skip on to the next index.
        /// </summary>
        private static bool GetDeviceIndex(String drive_letter, out int index)
        {
            if (!ReadNumOfDevices(out int num))
            {
                // index must be assigned on every path because it is an out parameter. The 0 is
                // ignored by the callers, which stop as soon as false comes back.
                index = 0;
                return false;
            }

            for (int i = 0; i < num; i++)
            {
                RegistryKey rkey = null;
                StringBuilder sub_key = new StringBuilder(key_service);
                sub_key.AppendFormat(@"\{0}\{1}{2}", subkey_device_table, context_device, i);
                try
                {
                    rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                    // A drive key without drive_letter reads as "", so it matches only an empty
                    // argument.
                    string drive_name = rkey.GetValue(context_drive_letter, "").ToString();
                    if (drive_name.CompareTo(drive_letter) == 0)
                    {
                        index = i;
                        return true;
                    }
                }
                catch (Exception excp)
                {
                    String message = excp.Message;
                    index = 0;
                    return false;
                }
                finally
                {
                    if (rkey != null)
                        rkey.Close();
                }
            }

            // Reached when no key matches or when NumOfDevices is 0.
            index = 0;
            return false;
        }

        /// <summary>
        /// A missing drive_state converts to 0 and yields RESET with true. On failure, state keeps
        /// the caller's value.
        /// </summary>
        public static bool GetDriveState(String drive_letter, ref DRIVE_STATE state)
        {
            if (!GetDeviceIndex(drive_letter, out int index))
                return false;

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder(key_service);
            sub_key.AppendFormat(@"\{0}\{1}{2}", subkey_device_table, context_device, index);
            try
            {
                LogReport.Send(MessageBasis.MessageId.GUI_INFO_COMMON, sub_key.ToString());

                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                // Convert.ToUInt32 rejects a negative DWORD with OverflowException, which returns
                // false. A number stored as text such as "3" converts and gives LTFS_MEDIA.
                state = (DRIVE_STATE)Convert.ToUInt32(rkey.GetValue(context_drive_state));
            }
            catch (Exception excp)
            {
                String message = excp.Message;
                return false;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return true;
        }

        public static String GetDeviceName(String drive_letter)
        {
            if (ReadNumOfDevices(out int num))
            {
                for (int i = 0; i < num; i++)
                {
                    if (ReadDeviceX(i, out int host, out int bus, out int target, out int lun, out StringBuilder letter) && 
                        letter.ToString().CompareTo(drive_letter) == 0)
                    {
                        return $"{host}.{bus}.{target}.{lun}";
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// The numeric inconsistency_reason is cast by value: 0 is CONSISTENT and 1 is EOD_MISSING.
        /// </summary>
        public enum INCONSISTENCY_REASON
        {
            CONSISTENT,
            EOD_MISSING
        }

        /// <summary>
        /// A missing value converts to 0, so it reads as CONSISTENT with true. A missing DeviceN
        /// key raises NullReferenceException, which is caught on its own, and the method returns
        /// false with the caller's value unchanged.
        /// </summary>
        public static bool GetInconsistencyReason(String drive_letter, ref INCONSISTENCY_REASON inconsistency_reason)
        {
            if (!GetDeviceIndex(drive_letter, out int index)) 
                return false;

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder(key_service);
            sub_key.AppendFormat(@"\{0}\{1}{2}", subkey_device_table, context_device, index);
            try
            {
                LogReport.Send(MessageBasis.MessageId.GUI_INFO_COMMON, sub_key.ToString());

                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                inconsistency_reason = (INCONSISTENCY_REASON)Convert.ToUInt32(rkey.GetValue(context_inconsistency_reason));
            }
            catch (NullReferenceException)
            {
                return false;
            }
            catch (Exception excp)
            {
                String message = excp.Message;
                return false;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return true;
        }

        /// <summary>
        /// Returns the highest of 2 and the three level values in the Log key, each missing value
        /// counting as 0, so the result is never below 2. For example, EventLogLevel 3,
        /// LogFileLevel 4 and LogViewLevel 1 give 4, which LtfsTools.SetLogLevel turns into
        /// --trace. A missing Log key returns false with 2. A value not stored as a DWORD fails the
        /// int cast and returns false with the highest level found so far.
        /// </summary>
        public static bool GetMaxLogLevel(out int log_level)
        {
            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();
            log_level = 2;

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_service, subkey_log);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());

                int eventLog_level;
                if (log_level < (eventLog_level = (int)rkey.GetValue(context_eventlog_level, 0)))
                    log_level = eventLog_level;

                int fileLog_level;
                if (log_level < (fileLog_level = (int)rkey.GetValue(context_logfile_level, 0)))
                    log_level = fileLog_level;

                int viewLog_level;
                if (log_level < (viewLog_level = (int)rkey.GetValue(context_logview_level, 0)))
                    log_level = viewLog_level;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return true;
        }

        /// <summary>
        /// Falls back to "dummy.log" both when the value is absent and when reading fails,
        /// including a value that is not a string and fails the cast. Only the failure case is
        /// reported, through LogReport with GUI_ERROR_REGISTRY.
        /// </summary>
        public static String GetLogFileName()
        {
            String file_name;

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_service, subkey_log);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                file_name = (String)rkey.GetValue(context_logfile_name, "dummy.log");
            }
            catch (Exception excp)
            {
                LogReport.Send(MessageBasis.MessageId.GUI_ERROR_REGISTRY, excp.Message);
                return "dummy.log";
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return file_name;
        }

        /// <summary>
        /// A missing Libraries key ends in the caught NullReferenceException and returns "". A key
        /// without the value returns null, because GetValue gives null and the cast keeps it.
        /// </summary>
        public static String GetDriveInterface()
        {
            String file_name = "";

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_lib);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                file_name = (String)rkey.GetValue(context_drive_interface);
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return file_name;
        }

        /// <summary>
        /// Main holds the LtfsExe, WorkDirectory and Backend values. Like GetDriveInterface, this
        /// returns "" for a missing key and null for a missing value.
        /// </summary>
        public static String GetLtfsExe()
        {
            String file_name = "";

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_main);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                file_name = (String)rkey.GetValue(context_ltfs_exe);
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return file_name;
        }

        public static String GetWorkDirectory()
        {
            String dir_name = "";

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_main);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                dir_name = (String)rkey.GetValue(context_work_dir);
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return dir_name;
        }

        /// <summary>
        /// "scsilib" comes back both when the value is absent, through GetValue's default, and when
        /// the Main key is missing, through the NullReferenceException branch. A value of another
        /// type fails the cast and leaves the initial "".
        /// </summary>
        public static String GetBackend()
        {
            string backend_name = "";

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_main);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                backend_name = (String)rkey.GetValue(context_backend, "scsilib");
            }
            catch (NullReferenceException)
            {
                backend_name = "scsilib";
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }

            return backend_name;
        }

        /// <summary>
        /// GetConfigPanel and GetLoginUser use a cast, not ToString, so they return null rather
        /// than "" for an absent value, unlike the other Panels string getters.
        /// </summary>
        public static String GetConfigPanel()
        {
            String panel_name = "";

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                panel_name = (String)rkey.GetValue(context_config_panel);
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return panel_name;
        }

        /// <summary>
        /// Any nonzero number gives true. A missing value converts to 0 and gives false, as do a
        /// missing Panels key and a value that cannot be converted.
        /// </summary>
        public static bool GetMediaPresence()
        {
            bool media_presence = false;

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                media_presence = (Convert.ToInt32(rkey.GetValue(context_media_presence)) == 0) ? false : true;
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return media_presence;
        }

        public static String GetLoginUser()
        {
            String login_user = "";

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                login_user = (String)rkey.GetValue(context_login_user);
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return login_user;
        }

        /// <summary>
        /// Builds the key-management options that are added to the format and check argument
        /// prefixes. Each of the four values defaults to "", and an option is added only for a
        /// non-empty value. If all four are empty, or the Kmi key is missing, the result is "".
        /// With only KmiDk set to abc the result is " --kmi-backend simple -o kmi_dk=abc ". It
        /// starts and ends with a space so it can sit between the registry prefix and the log-level
        /// switch.
        /// </summary>
        private static String GetKmiArg()
        {
            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();
            String strArg = "";
            String kmi_dk = "";
            String kmi_dki = "";
            String kmi_dk_fmt = "";
            String kmi_dki_fmt = "";

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_kmi);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());

                // If one value is not a string, the cast throws and the reads after it are
                // skipped. The values read before it are still used below.
                kmi_dk = (String)rkey.GetValue(context_kmi_dk, "");
                kmi_dki = (String)rkey.GetValue(context_kmi_dki, "");
                kmi_dk_fmt = (String)rkey.GetValue(context_kmi_dk_for_format, "");
                kmi_dki_fmt = (String)rkey.GetValue(context_kmi_dki_for_format, "");
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }

            if ((0 < kmi_dk.Length) || (0 < kmi_dki.Length) || (0 < kmi_dk_fmt.Length) || (0 < kmi_dki_fmt.Length))
            {
                // With KmiDk abc and KmiDkiForFormat xyz the text becomes " --kmi-backend simple
                // -o kmi_dk=abc -o kmi_dki_for_format=xyz ". The options always follow the fixed
                // order dk, dki, dk_for_format, dki_for_format.
                strArg = " --kmi-backend simple";
                if (0 < kmi_dk.Length)
                    strArg = strArg + " -o kmi_dk=" + kmi_dk;
                if (0 < kmi_dki.Length)
                    strArg = strArg + " -o kmi_dki=" + kmi_dki;
                if (0 < kmi_dk_fmt.Length)
                    strArg = strArg + " -o kmi_dk_for_format=" + kmi_dk_fmt;
                if (0 < kmi_dki_fmt.Length)
                    strArg = strArg + " -o kmi_dki_for_format=" + kmi_dki_fmt;

                strArg = strArg + " ";
            }

            return strArg;
        }

        /// <summary>
        /// Both out strings are set before the try, so they are assigned on every path. The
        /// executable name is read with ToString, so a missing FormatExe value throws, and "" comes
        /// back with the prefix and suffix still "", which KickFormatExe reports as an error. The
        /// prefix gets GetKmiArg's text appended, so KickFormatExe's command line runs: prefix,
        /// key-management options, log-level switch, option, suffix.
        /// </summary>
        public static String GetFormatExe(out String strArgPrefix, out String strArgSuffix)
        {
            String exe_name = "";

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            strArgPrefix = "";
            strArgSuffix = "";

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());

                exe_name = rkey.GetValue(context_format_exe).ToString();
                strArgPrefix = (String)rkey.GetValue(context_format_exe_arg_prefix, "");
                // GetKmiArg opens the Kmi key on its own, so a missing Kmi key adds nothing here
                // and does not stop the suffix read.
                strArgPrefix = strArgPrefix + GetKmiArg();
                strArgSuffix = (String)rkey.GetValue(context_format_exe_arg_suffix, "");
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return exe_name;
        }

        /// <summary>
        /// Same steps as GetFormatExe, using the CheckExe values. KickCheckExe and
        /// KickCheckExeGetList stop before starting a process when the returned name is "".
        /// </summary>
        public static String GetCheckExe(out String strArgPrefix, out String strArgSuffix)
        {
            String panel_name = "";

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            strArgPrefix = "";
            strArgSuffix = "";

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());

                panel_name = rkey.GetValue(context_check_exe).ToString();
                strArgPrefix = (String)rkey.GetValue(context_check_exe_arg_prefix, "");
                strArgPrefix = strArgPrefix + GetKmiArg();
                strArgSuffix = (String)rkey.GetValue(context_check_exe_arg_suffix, "");
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return panel_name;
        }

        /// <summary>
        /// This getter and the RollbackPanel, VersionPanel, LoadPanel and InfoCenter getters call
        /// ToString on the value. They return "" both when the key is missing and when the value
        /// is, since both cases end in a NullReferenceException.
        /// </summary>
        public static String GetCheckPanel()
        {
            String panel_name = "";

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());

                panel_name = rkey.GetValue(context_check_panel).ToString();
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return panel_name;
        }

        public static String GetRollbackPanel()
        {
            String panel_name = "";

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());

                panel_name = rkey.GetValue(context_rollback_panel).ToString();
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return panel_name;
        }

        public static String GetVersionPanel()
        {
            String panel_name = "";

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());

                panel_name = rkey.GetValue(context_version_panel).ToString();
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return panel_name;
        }

        public static String GetLoadPanel()
        {
            String panel_name = "";

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());

                panel_name = rkey.GetValue(context_load_panel).ToString();
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return panel_name;
        }

        public static String GetInfoCenter()
        {
            String location = "";

            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());

                location = rkey.GetValue(context_info_center).ToString();
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return location;
        }

        /// <summary>
        /// Expects a multi-string value. An absent value or a missing Panels key returns null, and
        /// a value of another type fails the String[] cast and also returns null, so callers need a
        /// null test, not an empty-array test.
        /// </summary>
        public static String[] GetBlockSizeCandidate()
        {
            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();
            String[] candidate = null;

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                candidate = (String[])rkey.GetValue(context_block_size);
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return candidate;
        }

        /// <summary>
        /// Reads the default value of the http open command and, when it holds a quoted part,
        /// returns the text inside the first pair of quotes: "C:\Apps\viewer.exe" "%1" gives
        /// C:\Apps\viewer.exe.
        /// </summary>
        public static String GetWebBrowser()
        {
            RegistryKey rkey = null;
            String path = "";

            try
            {
                rkey = Registry.ClassesRoot.OpenSubKey(key_default_browser);
                // GetValue("") reads the key's default value. If that is absent, ToString throws
                // and path stays "".
                path = rkey.GetValue("").ToString();
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }

            // With no quote both searches return -1 and the command is returned as read. With a
            // single quote end_pos is -1, and the text is again left as it is. An empty path also
            // gives -1 from both searches.
            int start_pos = path.IndexOf('\"');
            int end_pos = path.IndexOf('\"', start_pos + 1);
            if (start_pos != -1 && end_pos != -1)
                path = path.Substring(start_pos + 1, end_pos - start_pos - 1);

            return path;
        }

        /// <summary>
        /// A missing value or Panels key gives 0, and so does a value that does not convert to
        /// Int32.
        /// </summary>
        public static int GetNumRecentEventLogs()
        {
            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();
            int num_of_logs = 0;

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());

                num_of_logs = Convert.ToInt32(rkey.GetValue(context_recent_logs));
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return num_of_logs;
        }

        /// <summary>
        /// Same multi-string handling as GetBlockSizeCandidate: null when the value is absent or on
        /// any failure.
        /// </summary>
        public static String[] GetRecentLogLevel()
        {
            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();
            String[] level = null;

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                level = (String[])rkey.GetValue(context_recent_log_level);
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return level;
        }

        /// <summary>
        /// The three version getters read the Version key. They return "" when the key is missing
        /// or the cast fails, and null when the key exists without the value.
        /// </summary>
        public static String GetLtfsVersion()
        {
            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();
            String version = "";

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_version);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                version = (String)rkey.GetValue(context_ltfs);
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return version;
        }

        public static String GetLibraryVersion()
        {
            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();
            String version = "";

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_version);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                version = (String)rkey.GetValue(context_libltfs);
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return version;
        }

        public static String GetFormatVersion()
        {
            RegistryKey rkey = null;
            StringBuilder sub_key = new StringBuilder();
            String version = "";

            try
            {
                sub_key.AppendFormat(@"{0}\{1}", key_application, subkey_version);
                rkey = Registry.LocalMachine.OpenSubKey(sub_key.ToString());
                version = (String)rkey.GetValue(context_format);
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception excp)
            {
                String message = excp.Message;
            }
            finally
            {
                if (rkey != null)
                    rkey.Close();
            }
            return version;
        }

    }
}
