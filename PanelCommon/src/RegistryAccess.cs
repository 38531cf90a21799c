/*
 * Reads and writes the registry settings the panels share. One part is a device table under a
 * service key in HKLM: a device count plus one Device{n} subkey per device, holding address
 * numbers, a drive letter, and volume and drive-state values. The other parts are application
 * settings under a second HKLM key, and the default browser command from HKCR. Lookups by drive
 * letter first scan Device0 up to Device{count-1} through GetDeviceIndex to find the index, then
 * open that subkey. Methods that open a key close it in a finally block, and registry exceptions
 * are caught and turned into false, empty, null or default results.
 */
using System;
using System.Text;
using Microsoft.Win32;

namespace PanelCommon
{
    public class RegistryAccess
    {
        #region *** Registry keys ***
        /// <summary>
        /// Service key under HKLM. Its DeviceTable child holds the NumOfDevices count and one
        /// subkey per device, and its Log child holds the logging values.
        /// </summary>
        private const string key_service = @"SYSTEM\CurrentControlSet\services\LtfsMgr";
        private const string subkey_device_table = "DeviceTable";
        /// <summary>
        /// The count value, read as an integer. Together with the Device prefix it bounds the scan:
        /// a count of 3 means Device0, Device1 and Device2 are visited.
        /// </summary>
        private const string context_num_device   = "NumOfDevices";
        /// <summary>
        /// Prefix of each per-device subkey name; the index is appended directly, so index 5 gives
        /// the subkey Device5.
        /// </summary>
        private const string context_device       = "Device";

        /// <summary>
        /// Value names read and written under each Device{n} subkey; ReadDeviceX and WriteDeviceX
        /// move these four numbers together with drive_letter.
        /// </summary>
        private const string context_host     = "host";
        private const string context_bus      = "bus";
        private const string context_target   = "target";
        private const string context_lun      = "lun";
        /// <summary>
        /// Volume values read by GetTapeVolumeInfo. The three names are read as strings and the
        /// three space values are converted to unsigned 64-bit numbers.
        /// </summary>
        private const string context_volume_serial = "volume_serial";
        private const string context_volume_name   = "volume_name";
        private const string context_uuid = "UUID";
        private const string context_used_space   = "used_space";
        private const string context_free_space   = "free_space";
        private const string context_capacity     = "capacity";
        /// <summary>
        /// Numeric value cast straight to DRIVE_STATE by GetDriveState.
        /// </summary>
        private const string context_drive_state = "drive_state";
        /// <summary>
        /// Drive identity values read as strings into DRIVE_INFO by GetDriveInfo.
        /// </summary>
        private const string context_drive_ID = "ID";
        private const string context_drive_serial = "DriveSerial";
        private const string context_drive_firmware = "DriveFirmware";
        /// <summary>
        /// The value GetDeviceIndex and GetDeviceName compare against the caller's letter; when it
        /// is missing, a default of "" is used in the comparison.
        /// </summary>
        private const string context_drive_letter = "drive_letter";
        private const string context_inconsistency_reason = "inconsistency_reason";

        private const string subkey_fsd = "FSD";
        private const string subkey_fsdusr = "usrfsdrv";
        /// <summary>
        /// Log child of the service key; GetMaxLogLevel reads the three level values below and
        /// GetLogFileName reads the file name.
        /// </summary>
        private const string subkey_log = "Log";
        private const string context_eventlog_level = "EventLogLevel";
        private const string context_logfile_level  = "LogFileLevel";
        private const string context_logview_level  = "LogViewLevel";
        private const string context_logfile_name = "LogFileName";

        
        /// <summary>
        /// Application key under HKLM, used with the Main, Libraries, Panels, Version and Product
        /// subkeys by the general getters further down.
        /// </summary>
        private const string key_application  = @"Software\IBM\LTFS";
        private const string context_kernel  = "KernelModeFSD";
        private const string context_usr     = "FilesystemFSD";
        
        private const string subkey_main = "Main";
        private const string context_ltfs_exe = "LtfsExe";
        private const string context_work_dir = "WorkDirectory";
        private const string context_backend  = "Backend";
        private const string subkey_tool = "Tools";
        
        private const string subkey_lib = "Libraries";
        private const string context_drive_interface = "DriveInterface";
        
        private const string subkey_panel = "Panels";
        private const string context_config_panel     = "ConfigPanel";
        private const string context_media_presence   = "MediaPresence";
        private const string context_login_user       = "LoginUser";
        private const string context_format_exe       = "FormatExe";
        private const string context_check_exe        = "CheckExe";
        private const string context_check_panel      = "CheckPanel";
        private const string context_rollback_panel   = "RollbackPanel";
        private const string context_version_panel    = "VersionPanel";
        private const string context_load_panel       = "LoadPanel";
        private const string context_info_center      = "InfoCenter";
        /// <summary>
        /// These two are read as string arrays, so they must be stored as multi-string values; any
        /// other type fails the cast in their getters.
        /// </summary>
        private const string context_block_size = "BlockSizeCandidate";
        private const string context_recent_logs      = "NumRecentEventLogs";
        private const string context_recent_log_level = "RecentLogLevel";
        private const string subkey_version = "Version";
        private const string context_ltfs     = "LTFS";
        private const string context_libltfs  = "LibLTFS";
        private const string context_format   = "Format";
        private const string context_license  = "License";

        private const string subkey_product    = "Product";
        private const string context_name      = "Name";
        private const string context_copyright = "Copyright";

        /// <summary>
        /// Path under HKCR whose default value holds the command line GetWebBrowser parses.
        /// </summary>
        private const string key_default_browser=@"http\shell\open\command";
        #endregion
        #region *** Enumeration definition ***
        /// <summary>
        /// Numbered from 0 in declaration order (RESET 0 through MAX_ICON 10). GetDriveState casts
        /// the stored number directly, so inserting or reordering members changes what every stored
        /// value means.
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
            MAX_ICON,
        }

        /// <summary>
        /// CONSISTENT is 0 and EOD_MISSING is 1. A missing registry value converts to 0 and so
        /// reads as CONSISTENT.
        /// </summary>
        public enum INCONSISTENCY_REASON
        {
            CONSISTENT, 
            EOD_MISSING,
        }

        #endregion
        #region *** Structure definition ***
        /// <summary>
        /// Filled by GetTapeVolumeInfo. On any failure there, ClearInfo resets it, so a caller sees
        /// either a full read or the cleared state, never a half-filled struct.
        /// </summary>
        public struct TAPE_VOLUME_INFO
        {
            public string volume_serial;
            public string volume_name;
            public string uuid;
            public UInt64 used_space;
            public UInt64 free_space;
            public UInt64 capacity;

            /// <summary>
            /// Leaves the strings empty rather than null and the space counts at zero, so cleared
            /// values can be formatted without null checks.
            /// </summary>
            public void ClearInfo()
            {
                this.volume_serial = "";
                this.volume_name = "";
                this.uuid = "";
                this.used_space = 0;
                this.free_space = 0;
                this.capacity = 0;
            }
        }

        /// <summary>
        /// Filled field by field by GetDriveInfo; it is not reset when that method fails.
        /// </summary>
        public struct DRIVE_INFO
        {
            public string id;
            public string serial;
            public string firmware;
        }
        #endregion
        #region *** Device table operation ***
        /// <summary>
        /// Reads one named string value from DeviceTable. Returns false with an empty buffer if the
        /// key is missing or the value is not a string. For example, asking for NumOfDevices,
        /// stored as a number, fails the string cast.
        /// </summary>
        public static bool ReadDeviceTable(string name, out string buffer)
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_service, RegistryAccess.subkey_device_table);
                // Opens read-only. OpenSubKey returns null for a missing key, so the GetValue
                // below throws and the catch handles it.
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                // A missing value yields the "" default; a present non-string value throws
                // InvalidCastException and lands in the catch.
                buffer = (string)key.GetValue(name, "");

                LogReport.Send(60103, String.Format("ReadDeviceTable: key={0}\\{1}, name={2}, value={3}", 
                                                               RegistryAccess.key_service,
                                                               RegistryAccess.subkey_device_table, name, buffer));
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_DeviceTable_1, name, e.Message));
                // The out parameter must be assigned on every path, so the failure path sets it to
                // empty before returning.
                buffer = "";
                return false;
            }
            finally
            {
                if (key != null) key.Close();
            }
            return true;
        }

        /// <summary>
        /// Reads the device count that bounds every scan over Device{n}. A missing value converts
        /// to 0 and still returns true, so callers then see an empty table rather than an error.
        /// </summary>
        public static bool ReadNumOfDevices(out int val)
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_service, RegistryAccess.subkey_device_table);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                // Convert.ToInt32 turns a null (missing value) into 0 and accepts a numeric
                // string, while a non-numeric string throws FormatException.
                val = Convert.ToInt32(key.GetValue(RegistryAccess.context_num_device));

                LogReport.Send(60103, String.Format("ReadNumOfDevices: {0}", val.ToString()));
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_NumOfDevices_1, e.Message));
                val = 0;
                return false;
            }
            finally
            {
                if (key != null) key.Close();
            }
            return true;
        }

        /// <summary>
        /// Overwrites the device count. It does not create or delete any Device{n} subkeys, so
        /// callers keep the count and the subkeys in step themselves.
        /// </summary>
        public static bool WriteNumOfDevices(int val)
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_service, RegistryAccess.subkey_device_table);
                // The second argument opens the key writable, which SetValue needs. A missing
                // DeviceTable key is not created here: OpenSubKey returns null and the call fails
                // with false.
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString(), true);
                // An int passed to SetValue is stored as a 32-bit number, the form
                // ReadNumOfDevices converts back.
                key.SetValue(RegistryAccess.context_num_device, val);

                LogReport.Send(60103, String.Format("WriteNumOfDevices: {0}", val.ToString()));
            }
            catch (Exception e)
            {
                LogReport.Send(60136, String.Format(Properties.Resources.RegistryAccess_NumOfDevices_1, e.Message));
                val = 0;
                return false;
            }
            finally
            {
                if (key != null) key.Close();
            }
            return true;
        }

        /// <summary>
        /// Reads the four address numbers and drive letter of Device{x}. On failure all four
        /// numbers are -1 and false is returned, which GetDeviceName uses to skip the entry.
        /// </summary>
        public static bool ReadDeviceX(int x,
                                       out int     host,
                                       out int     bus,
                                       out int     target,
                                       out int     lun,
                                       out StringBuilder letter)
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder(RegistryAccess.key_service);

            // Builds the path service key\DeviceTable\Device{x}; for x = 2 the last part is
            // Device2.
            keyname.AppendFormat(@"\{0}\{1}{2}",
                                 RegistryAccess.subkey_device_table, RegistryAccess.context_device, x);

            // Created before the try so the out parameter is assigned even when the registry read
            // fails.
            letter = new StringBuilder();

            try
            {
                LogReport.Send(60103, keyname.ToString());

                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                host     = Convert.ToInt32(key.GetValue(RegistryAccess.context_host));
                bus      = Convert.ToInt32(key.GetValue(RegistryAccess.context_bus));
                target   = Convert.ToInt32(key.GetValue(RegistryAccess.context_target));
                lun      = Convert.ToInt32(key.GetValue(RegistryAccess.context_lun));
                // A missing drive_letter gives an empty letter, not a failure; the numbers above
                // convert a missing value to 0 in the same way.
                letter.Append(key.GetValue(RegistryAccess.context_drive_letter, "").ToString());
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_ReadDeviceX, x, e.Message));
                // -1 marks the failure. The letter keeps whatever was appended before the
                // exception, which is nothing unless the failure came after the last read.
                host   = -1;
                bus    = -1;
                target = -1;
                lun    = -1;
                return false;
            }
            finally
            {
                if (key != null) key.Close();
            }
            return true;
        }

        /// <summary>
        /// Writes one device's address and drive letter, creating Device{x} if needed. It does not
        /// touch NumOfDevices, so the count must be raised separately for a new index to be
        /// scanned.
        /// </summary>
        public static bool WriteDeviceX(int x,
                                        int host,
                                        int bus,
                                        int target,
                                        int lun,
                                        string letter)
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder(RegistryAccess.key_service);

            keyname.AppendFormat(@"\{0}\{1}{2}",
                                 RegistryAccess.subkey_device_table, RegistryAccess.context_device, x);

            try
            {
                // Unlike WriteNumOfDevices, CreateSubKey creates any missing levels of the path
                // and opens the result writable.
                key = Registry.LocalMachine.CreateSubKey(keyname.ToString());
                key.SetValue(RegistryAccess.context_host, host);
                key.SetValue(RegistryAccess.context_bus, bus);
                key.SetValue(RegistryAccess.context_target, target);
                key.SetValue(RegistryAccess.context_lun, lun);
                // The numbers above are stored as 32-bit values and the letter as a string value,
                // matching the conversions in ReadDeviceX.
                key.SetValue(RegistryAccess.context_drive_letter, letter);
            }
            catch (Exception e)
            {
                LogReport.Send(60136, String.Format(Properties.Resources.RegistryAccess_WriteDeviceX, x, host, bus, target, lun, e.Message));
                return false;
            }
            finally
            {
                if (key != null) key.Close();
            }
            return true;
            
        }

        /// <summary>
        /// Removes Device{x} and everything under it. Registry.DeleteSubKeyTree throws when the
        /// subkey does not exist, so deleting an absent index returns false.
        /// </summary>
        private static bool DeleteDeviceX(int x)
        {
            StringBuilder keyname = new StringBuilder();

            keyname.AppendFormat(@"{0}\{1}\{2}{3}",
                                 RegistryAccess.key_service, RegistryAccess.subkey_device_table,
                                 RegistryAccess.context_device, x);
            try
            {
                LogReport.Send(60103, String.Format("DeleteDeviceX: subkey={0}", keyname.ToString()));

                Registry.LocalMachine.DeleteSubKeyTree(keyname.ToString());
            }
            catch (Exception e)
            {
                LogReport.Send(60137, String.Format(Properties.Resources.RegistryAccess_DeleteDeviceX, x, keyname.ToString(), e.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes Device0 through Device{count-1} in order. The count value itself is left as it
        /// is.
        /// </summary>
        public static bool DeleteDeviceAll()
        {
            int len;
            if (!RegistryAccess.ReadNumOfDevices(out len)) return false;

            for (int i = 0; i < len; i++)
            {
                // Stops at the first failure. With a count of 3 and Device1 absent, Device0 is
                // already gone, Device2 remains, and false is returned.
                if (!RegistryAccess.DeleteDeviceX(i)) return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the device whose drive_letter equals the argument, then reads its volume values.
        /// Both failure paths call ClearInfo before returning false.
        /// </summary>
        public static bool GetTapeVolumeInfo(string drive_letter, ref TAPE_VOLUME_INFO info)
        {
            int device_index = 0;

            if (!GetDeviceIndex(drive_letter, ref device_index))
            {
                info.ClearInfo();
                return false;
            }

            // Confirm device_X subkey
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder(RegistryAccess.key_service);
            keyname.AppendFormat(@"\{0}\{1}{2}",
                                 RegistryAccess.subkey_device_table,
                                 RegistryAccess.context_device, device_index);
            try
            {
                LogReport.Send(60103, keyname.ToString());
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                // ToString on a missing value throws NullReferenceException, so a missing name,
                // serial or UUID fails the whole read.
                info.volume_serial = key.GetValue(RegistryAccess.context_volume_serial).ToString();
                info.volume_name = key.GetValue(RegistryAccess.context_volume_name).ToString();
                info.uuid = key.GetValue(RegistryAccess.context_uuid).ToString();
                // The space values convert a missing entry to 0 without throwing, so only their
                // presence as non-numeric text causes a failure.
                info.used_space = Convert.ToUInt64(key.GetValue(RegistryAccess.context_used_space));
                info.free_space = Convert.ToUInt64(key.GetValue(RegistryAccess.context_free_space));
                info.capacity = Convert.ToUInt64(key.GetValue(RegistryAccess.context_capacity));
            }
            catch (Exception e)
            {
                LogReport.Send(60102, string.Format(Properties.Resources.RegistryAccess_GetTapeVolumeInfo, device_index, e.Message));
                // Resets fields that may already have been filled from this device before the
                // exception.
                info.ClearInfo();
                return false;
            }
            finally
            {
                if (key != null) key.Close();
            }
            return true;
        }

        /// <summary>
        /// Same lookup as GetTapeVolumeInfo, but for the drive identity values. Nothing is cleared
        /// on failure: fields read before the failing value keep their new contents and later ones
        /// keep the caller's.
        /// </summary>
        public static bool GetDriveInfo(string drive_letter, ref DRIVE_INFO info)
        {
            int device_index = 0;

            if (!GetDeviceIndex(drive_letter, ref device_index))
            {
                return false;
            }

            // Confirm device_X subkey
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder(RegistryAccess.key_service);
            keyname.AppendFormat(@"\{0}\{1}{2}",
                                 RegistryAccess.subkey_device_table,
                                 RegistryAccess.context_device, device_index);
            try
            {
                LogReport.Send(60103, keyname.ToString());
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                // Each value goes through ToString, so a missing ID, serial or firmware throws and
                // ends the read at that field.
                info.id = key.GetValue(RegistryAccess.context_drive_ID).ToString();
                info.serial = key.GetValue(RegistryAccess.context_drive_serial).ToString();
                info.firmware = key.GetValue(RegistryAccess.context_drive_firmware).ToString();
            }
            catch (Exception e)
            {
                LogReport.Send(60135, string.Format(Properties.Resources.RegistryAccess_GetTapeVolumeInfo, device_index, e.Message));
                return false;
            }
            finally
            {
                if (key != null) key.Close();
            }
            return true;
        }

        /// <summary>
        /// Linear scan from Device0 for the first subkey whose drive_letter matches. With
        /// duplicates, the lowest index wins. A null argument never matches, since any string
        /// compares greater than null.
        /// </summary>
        private static bool GetDeviceIndex(string drive_letter, ref int index)
        {
            int num_devices;
            if (!ReadNumOfDevices(out num_devices)) return false;

            for (int i=0; i<num_devices; i++)
            {
                RegistryKey key = null;
                StringBuilder keyname = new StringBuilder(RegistryAccess.key_service);
                keyname.AppendFormat(@"\{0}\{1}{2}",
                                     RegistryAccess.subkey_device_table, RegistryAccess.context_device, i);
                try
                {
                    key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                    // CompareTo is case-sensitive, so "e" does not find a device stored as "E".
                    // Because a missing value defaults to "", an empty argument matches the first
                    // device that has no drive_letter.
                    if (key.GetValue(RegistryAccess.context_drive_letter, "").ToString().CompareTo(drive_letter) == 0)
                    {
                        index = i;
                        return true;
                    }
                }
                catch (Exception e)
                {
                    LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_GetDeviceIndex, i, e.Message));
                    // A missing or unreadable Device{i} ends the whole scan with false, even if a
                    // later index would have matched.
                    return false;
                }
                finally
                {
                    if (key != null) key.Close();
                }
            }
            // Reached when the count is 0 or no subkey matched; index is left at the caller's
            // value.
            return false;
        }

        /// <summary>
        /// Returns the stored drive_state of the device with this letter. The ref value is changed
        /// only when the read succeeds.
        /// </summary>
        public static bool GetDriveState(string drive_letter, ref DRIVE_STATE state)
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder(RegistryAccess.key_service);

            int device_index = 0;
            if (!GetDeviceIndex(drive_letter, ref device_index)) return false;

            keyname.AppendFormat(@"\{0}\{1}{2}",
            RegistryAccess.subkey_device_table, RegistryAccess.context_device, device_index);
            try
            {
                LogReport.Send(60103, keyname.ToString());
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                // A stored 3 gives LTFS_MEDIA and a stored 8 gives MEDIA_LOADING. A missing value
                // converts to 0 and is returned as RESET with true.
                state = (DRIVE_STATE)(Convert.ToUInt32(key.GetValue(RegistryAccess.context_drive_state)));
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_GetTapeVolumeInfo, device_index, e.Message));
                return false;
            }
            finally
            {
                if (key != null) key.Close();
            }
            return true;
        }

        /// <summary>
        /// Builds a dotted address string for the device with this letter, or "" when none is
        /// found. The scan goes through ReadDeviceX rather than GetDeviceIndex.
        /// </summary>
        public static String GetDeviceName(string drive_letter)
        {
            int num_devices = 0;
            if (ReadNumOfDevices(out num_devices))
            {
                int host = 0, bus = 0, target = 0, lun = 0;
                StringBuilder letter_buffer;
                for (int i = 0; i < num_devices; i++)
                {
                    // A Device{i} that fails to read is skipped and the scan continues, unlike
                    // GetDeviceIndex, which stops at the first unreadable index.
                    if (   ReadDeviceX(i, out host, out bus, out target, out lun, out letter_buffer)
                        && letter_buffer.ToString().CompareTo(drive_letter) == 0)
                    {
                        return String.Format("{0}.{1}.{2}.{3}", host, bus, target, lun);
                    }
                }
            }
            LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_DeviceName, drive_letter));
            return "";
        }

        /// <summary>
        /// Reads the inconsistency_reason value for the device with this letter; the ref value is
        /// changed only on success.
        /// </summary>
        public static bool GetInconsistencyReason(string drive_letter, ref INCONSISTENCY_REASON inconsistency_reason)
        {
            int device_index = 0;

            if (!GetDeviceIndex(drive_letter, ref device_index))
            {
                return false;
            }

            // Confirm device_X subkey
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder(RegistryAccess.key_service);
            keyname.AppendFormat(@"\{0}\{1}{2}",
                                 RegistryAccess.subkey_device_table,
                                 RegistryAccess.context_device, device_index);
            try
            {
                LogReport.Send(60103, keyname.ToString());
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                // A missing value converts to 0 and is returned as CONSISTENT with true.
                inconsistency_reason = (INCONSISTENCY_REASON)(Convert.ToUInt32(key.GetValue(RegistryAccess.context_inconsistency_reason)));
            }
            catch (NullReferenceException)
            {
                // This path is taken when OpenSubKey returned null because Device{n} is absent.
                LogReport.Send(60135, Properties.Resources.RegistryAccess_InconsistencyReason_1);
                return false;
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_InconsistencyReason_2, e.Message));
                return false;
            }
            finally
            {
                if (key != null) key.Close();
            }
            return true;
        }

        #endregion
        #region *** Log operation ***
        /// <summary>
        /// Returns in log_level the highest of 2 and the three stored log levels. Example:
        /// EventLogLevel 1, LogFileLevel 4 and LogViewLevel 3 go 2, 2, 4, 4, giving 4.
        /// </summary>
        public static bool GetMaxLogLevel(out int log_level)
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();

            // Set before the try so it is both the floor of the result and the value left on
            // failure when the Log key is missing.
            log_level = 2;
            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_service, RegistryAccess.subkey_log);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());

                int event_log;
                // The direct int cast works only for a 32-bit numeric value or the 0 default; a
                // value stored as text throws InvalidCastException.
                if (log_level < (event_log = (int)key.GetValue(RegistryAccess.context_eventlog_level, 0)))
                    log_level = event_log;

                int log_file;
                if (log_level < (log_file = (int)key.GetValue(RegistryAccess.context_logfile_level, 0)))
                    log_level = log_file;

                int log_view;
                if (log_level < (log_view = (int)key.GetValue(RegistryAccess.context_logview_level, 0)))
                    log_level = log_view;
            }
            catch
            {
                // No log entry is made here. log_level keeps the largest level read before the
                // failure, and false is returned.
                return false;
            }
            finally
            {
                if (key != null) key.Close();
            }
            return true;
        }

        /// <summary>
        /// Returns the stored log file name, or "" when the Log key is missing, the value is absent
        /// or the value is not a string.
        /// </summary>
        public static string GetLogFileName()
        {
            string buffer;
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_service, RegistryAccess.subkey_log);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                buffer = (string)key.GetValue(RegistryAccess.context_logfile_name, "");
            }
            catch (Exception e)
            {
                LogReport.Send(60135, e.Message);
                return "";
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }

        #endregion
        #region *** General operation ***
        /// <summary>
        /// Reads DriveInterface from the Libraries subkey. A missing key returns ""; an existing
        /// key without the value returns null, because casting a null GetValue result does not
        /// throw.
        /// </summary>
        public static string GetDriveInterface()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string buffer = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_lib);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                buffer = (string)key.GetValue(RegistryAccess.context_drive_interface);
            }
            catch (NullReferenceException)
            {
                // Reached when the Libraries subkey does not exist; buffer keeps its "" start
                // value.
                LogReport.Send(60135, Properties.Resources.RegistryAccess_DriveInterface_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_DriveInterface_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Reads LtfsExe from Main. The null-versus-empty behaviour is the same as in
        /// GetDriveInterface.
        /// </summary>
        public static string GetLtfsExe()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string buffer = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_main);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                buffer = (string)key.GetValue(RegistryAccess.context_ltfs_exe);
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_LtfsExe_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_LtfsExe_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Reads WorkDirectory from Main; a missing key gives "", a missing value gives null.
        /// </summary>
        public static string GetWorkDirectory()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string buffer = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_main);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                buffer = (string)key.GetValue(RegistryAccess.context_work_dir);
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_WorkDirectory_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_WorkDirectory_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Reads Backend from Main, falling back to "scsilib". The fallback applies when the value
        /// or the key is missing; other failures, such as a non-string value, return "".
        /// </summary>
        public static string GetBackend()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string buffer = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_main);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                // The GetValue default covers a present key without a Backend value.
                buffer = (string)key.GetValue(RegistryAccess.context_backend, "scsilib");
            }
            catch (NullReferenceException)
            {
                // A missing Main key lands here, so it gets the same fallback as a missing value.
                buffer = "scsilib";
                LogReport.Send(60135, Properties.Resources.RegistryAccess_Backend_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_Backend_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Reads ConfigPanel from Panels; a missing key gives "" and a missing value null.
        /// </summary>
        public static string GetConfigPanel()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string buffer = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_panel);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                buffer = (string)key.GetValue(RegistryAccess.context_config_panel);
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_ConfigPanel_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_ConfigPanel_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }

        /// <summary>
        /// True only when MediaPresence converts to a non-zero number. A missing key, a missing
        /// value (converted to 0) or non-numeric text all give false.
        /// </summary>
        public static bool GetMediaPresence()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            bool ret = false;

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_panel);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                // A numeric string such as "1" also converts and counts as true.
                ret = (Convert.ToInt32(key.GetValue(RegistryAccess.context_media_presence)) != 0);
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_MediaPresence_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_MediaPresence_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return ret;
        }

        /// <summary>
        /// Reads LoginUser from Panels; a missing key gives "" and a missing value null.
        /// </summary>
        public static string GetLoginUser()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string buffer = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_panel);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                buffer = (string)key.GetValue(RegistryAccess.context_login_user);
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_LoginUser_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_LoginUser_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }
        #endregion
        #region *** About LTFS Formatter ***
        /// <summary>
        /// Reads FormatExe from Panels. Unlike the casting getters, ToString accepts any value
        /// type, and a missing value throws NullReferenceException, so the result is "" rather than
        /// null.
        /// </summary>
        public static string GetFormatExe()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string buffer = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_panel);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                buffer = (key.GetValue(RegistryAccess.context_format_exe)).ToString();
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_FormatExe_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_FormatExe_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Reads CheckExe from Panels in the same ToString form, giving "" whether the key or the
        /// value is missing.
        /// </summary>
        public static string GetCheckExe()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string buffer = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_panel);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                buffer = (key.GetValue(RegistryAccess.context_check_exe)).ToString();
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_CheckExe_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_CheckExe_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Reads CheckPanel from Panels; a missing key or value gives "".
        /// </summary>
        public static string GetCheckPanel()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string buffer = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_panel);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                buffer = (key.GetValue(RegistryAccess.context_check_panel)).ToString();
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_CheckPanel_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_CheckPanel_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Reads RollbackPanel from Panels; a missing key or value gives "".
        /// </summary>
        public static string GetRollbackPanel()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string buffer = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_panel);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                buffer = (key.GetValue(RegistryAccess.context_rollback_panel)).ToString();
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_RollbackPanel_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_RollbackPanel_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }


        /// <summary>
        /// Reads VersionPanel from Panels; a missing key or value gives "".
        /// </summary>
        public static string GetVersionPanel()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string buffer = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_panel);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                buffer = (key.GetValue(RegistryAccess.context_version_panel)).ToString();
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_VersionPanel_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_VersionPanel_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Reads LoadPanel from Panels; a missing key or value gives "".
        /// </summary>
        public static string GetLoadPanel()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string buffer = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_panel);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                buffer = (key.GetValue(RegistryAccess.context_load_panel)).ToString();
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_LoadPanel_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_LoadPanel_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Reads InfoCenter from Panels; a missing key or value gives "".
        /// </summary>
        public static string GetInfoCenter()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string buffer = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_panel);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                buffer = (key.GetValue(RegistryAccess.context_info_center)).ToString();
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_VersionPanel_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_VersionPanel_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Returns the BlockSizeCandidate strings, or null (not an empty array) when the key or
        /// value is missing or the value is not a multi-string.
        /// </summary>
        public static string[] GetBlockSizeCandidate()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string[] buffer = null;

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_panel);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                // A missing value casts to null without throwing; a single string value throws
                // InvalidCastException and is caught.
                buffer = (string[])(key.GetValue(RegistryAccess.context_block_size));
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_VersionPanel_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_VersionPanel_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }

        #endregion
        #region *** About LTFS Configurator ***
        /// <summary>
        /// Returns the text between the first two double quotes of the default HKCR http open
        /// command, or the whole command when it has fewer than two quotes, or "" when it cannot be
        /// read.
        /// </summary>
        public static string GetWebBrowser()
        {
            RegistryKey key = null;
            string buffer = "";

            try
            {
                key = Registry.ClassesRoot.OpenSubKey(key_default_browser);
                // The empty name reads the key's default value; ToString on a missing value throws
                // and is caught, leaving "".
                buffer = key.GetValue("").ToString();
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_WebBrowser_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_WebBrowser_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }

            // With no quote, start is -1 and the next search begins at index 0, so it also returns
            // -1 and the text is left unchanged.
            int start = buffer.IndexOf('\"');
            int end   = buffer.IndexOf('\"', start + 1);
            // For "\"C:\Browser\b.exe\" -- \"%1\"", start is 0 and end is 17, giving
            // C:\Browser\b.exe.
            if (start != -1 && end != -1) buffer = buffer.Substring(start + 1, end - start - 1);

            return buffer;
        }
        #endregion
        #region *** Log Viewer ***
        /// <summary>
        /// Reads NumRecentEventLogs from Panels; a missing key or value gives 0, and non-numeric
        /// text also leaves 0 after the caught exception.
        /// </summary>
        public static int GetNumRecentEventLogs()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            int num_logs = 0;

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_panel);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                num_logs = Convert.ToInt32(key.GetValue(RegistryAccess.context_recent_logs));
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_RecentLogs_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_RecentLogs_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return num_logs;
        }

        /// <summary>
        /// Returns the RecentLogLevel strings, or null when the key or value is missing or the
        /// value is not a multi-string.
        /// </summary>
        public static string[] GetRecentLogLevel()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string[] recent_log_level = null;

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_panel);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                recent_log_level = (string[])key.GetValue(RegistryAccess.context_recent_log_level);
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_RecentLogLevel_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_RecentLogLevel_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return recent_log_level;
        }
        #endregion
        #region *** Version Information ***
        /// <summary>
        /// Reads the LTFS value from the Version subkey; a missing key gives "" and a missing value
        /// null.
        /// </summary>
        public static string GetLtfsVersion()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string buffer = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_version);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                buffer = (string)key.GetValue(RegistryAccess.context_ltfs);
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_LtfsVersion_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_LtfsVersion_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Reads LibLTFS from Version, with the same "" or null results as the other casting
        /// getters.
        /// </summary>
        public static string GetLibraryVersion()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string buffer = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_version);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                buffer = (string)key.GetValue(RegistryAccess.context_libltfs);
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_LibraryVersion_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_LibraryVersion_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Reads Format from Version; a missing key gives "" and a missing value null.
        /// </summary>
        public static string GetFormatVersion()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string buffer = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_version);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                buffer = (string)key.GetValue(RegistryAccess.context_format);
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_FormatVersion_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_FormatVersion_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Reads License from Version; a missing key gives "" and a missing value null.
        /// </summary>
        public static string GetLicense()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string buffer = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_version);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                buffer = (string)key.GetValue(RegistryAccess.context_license);
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_FormatVersion_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_FormatVersion_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Reads Name from the Product subkey; a missing key gives "" and a missing value null.
        /// </summary>
        public static string GetProductName()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string name = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_product);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                name = (string)key.GetValue(RegistryAccess.context_name);
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_FormatVersion_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_FormatVersion_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return name;
        }

        public static string GetProductCopyright()
        {
            RegistryKey key = null;
            StringBuilder keyname = new StringBuilder();
            string copyright = "";

            try
            {
                keyname.AppendFormat(@"{0}\{1}",
                                     RegistryAccess.key_application, RegistryAccess.subkey_product);
                key = Registry.LocalMachine.OpenSubKey(keyname.ToString());
                copyright = (string)key.GetValue(RegistryAccess.context_copyright);
            }
            catch (NullReferenceException)
            {
                LogReport.Send(60135, Properties.Resources.RegistryAccess_FormatVersion_1);
            }
            catch (Exception e)
            {
                LogReport.Send(60135, String.Format(Properties.Resources.RegistryAccess_FormatVersion_2, e.Message));
            }
            finally
            {
                if (key != null) key.Close();
            }
            return copyright;
        }
        #endregion
    }
}
