/*
 * Reads and writes the management service's settings in the local machine registry: a device table
 * and log options under the service key, and program paths, panel flags and version strings under
 * the application key. The device table is a NumOfDevices count plus subkeys Device0, Device1 and
 * so on, and DeleteDeviceAll and GetDriveState walk indices from 0 up to that count. Each method
 * opens one key, reads or writes, and closes it in finally. A missing key makes OpenSubKey return
 * null, and the following NullReferenceException drives most fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;

namespace LtfsMgmtLib.AncientCode.LtfsManager
{
    static class RegistryAccess
    {
        //
        // Registry keys
        //
        const string key_service = "SYSTEM\\CurrentControlSet\\services\\LtfsMgr";
        // LoadAlways context
        const string context_loadalways = "LoadAlways";
        // DeviceTable
        const string subkey_device_table = "DeviceTable";
        /// <summary>
        /// Count of DeviceN subkeys; loops in this class visit indices 0 through count minus 1, so
        /// an entry at or above the count is never read or deleted.
        /// </summary>
        const string context_num_device = "NumOfDevices";
        /// <summary>
        /// Suffixed with the index to form each entry's subkey name, e.g. index 3 gives Device3
        /// under DeviceTable.
        /// </summary>
        const string context_device = "Device";
        const string context_device_host = "host";
        const string context_device_bus = "bus";
        const string context_device_target = "target";
        const string context_device_lun = "lun";
        /// <summary>
        /// GetDriveState compares this value against an upper-cased argument, so an entry is found
        /// only when its letter is stored in upper case.
        /// </summary>
        const string context_device_drive_letter = "drive_letter";
        const string context_device_ID = "ID";
        const string context_device_serial = "DriveSerial"; // 2012/11/2 Change serial->DriveSerial for conform Technician panel
        const string context_device_firmware = "DriveFirmware"; // 2012/11/2 Change firmware->DriveFirmware for conform Technician panel
        /// <summary>
        /// The per-entry value names from here down are written by WriteDeviceX and read back by
        /// ReadAndSetDeviceInternal and GetDriveState; renaming one leaves existing entries under
        /// the old name unread.
        /// </summary>
        const string context_device_drive_state = "drive_state";
        const string context_device_UUID = "UUID";
        const string context_device_volume_name = "volume_name";
        const string context_device_volume_serial = "volume_serial";
        const string context_device_inconsistency_reason = "inconsistency_reason"; // 2012/11/9 Add
        // FSD
        const string subkey_fsd = "FSD";
        const string subkey_fsdusr = "usrfsdrv";
        // Log
        const string subkey_log = "Log";
        const string context_eventlog_level = "EventLogLevel";
        const string context_logfile_level = "LogFileLevel";
        const string context_logview_level = "LogViewLevel";
        /// <summary>
        /// Holds the LtfsMgr-specific level; when it is absent, GetLtfsMgrLogLevel falls back to
        /// the highest of the three general levels.
        /// </summary>
        const string context_logltfsmgr_level = "LogLtfsMgr";
        const string context_check_loglevel = "CheckLogLevel";      // 2014/03/22 Add
        const string context_log_filterout = "LogFilterOut";		// 2014/03/22 Add ログ出力対象以外のフィルタ
        const string context_logfile_name = "LogFileName";
        const string context_dump_file = "DumpPreserveDays";
        const string context_logfile_path = "LogFilePath";			// 2013/03/14 Add 全体ログ保存先フォルダ
        const string context_delay_on_service_start = "DelayOnServiceStart";    // 2014/5/21 Add ACSF-3149対応に伴いサービス起動時の処理待ちがカウントフリーズしないように時間リミットを過ぎたらリトライに戻すように構造変更したので起動時の余裕時間の設定場所を引越
        // LoginUser
        const string key_application = "Software\\IBM\\LTFS";
        // Main
        const string context_kernel = "KernelModeFSD";
        const string context_usr = "FilesystemFSD";
        const string subkey_main = "Main";
        /// <summary>
        /// Read with no default, so a key without this value yields a null executable path, while
        /// the prefix and suffix values default to empty.
        /// </summary>
        const string context_ltfs_exe = "LtfsExe";
        const string context_ltfs_exe_arg_prefix = "LtfsExeArgPrefix";
        const string context_ltfs_exe_arg_suffix = "LtfsExeArgSuffix";
        const string context_work_dir = "WorkDirectory";
        const string context_working_dir = "WorkingDirectory";
        const string context_backend = "Backend";
        // Tools
        const string subkey_tool = "Tools";
        // Libraries (lib)
        const string subkey_lib = "Libraries";
        const string context_drive_interface = "DriveInterface";
        // Panels
        const string subkey_panel = "Panels";
        const string context_config_panel = "ConfigPanel";
        const string context_media_presence = "MediaPresence";
        const string context_login_user = "LoginUser";
        // Version
        const string subkey_version = "Version";
        const string context_ltfs = "LTFS";
        const string context_libltfs = "LibLTFS";
        const string context_format = "Format";


        /// <summary>
        /// がLoadAlwaysから開始するか
        /// </summary>
        /// <returns>bool: 常に開始:true/常に自動開始しない:false</returns>
        public static bool DoesLoadAlways()
        {
            // Starts true and is cleared only when the service key or the LoadAlways value is
            // missing; the value's content is never examined, so even a stored 0 gives true.
            RegistryKey key_read = null;
            bool result = true;
            try
            {
                // OpenSubKey returns null for a missing key, so GetValue then throws
                // NullReferenceException, the only exception caught here; access errors reach the
                // caller.
                key_read = Registry.LocalMachine.OpenSubKey(RegistryAccess.key_service);
                if (key_read.GetValue(RegistryAccess.context_loadalways) == null)
                {
                    result = false;
                }
            }
            catch (NullReferenceException)
            {
                result = false;
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// デバイステーブルを読み込む（単一の値）
        /// </summary>
        /// <param name="name">値の名前</param>
        /// <param name="buffer">値</param>
        /// <returns>bool: 正常:true/異常:false</returns>
        public static bool ReadDeviceTable(string name, out string buffer)
        {
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            try
            {
                subkey.AppendFormat("{0}\\{1}", key_service, subkey_device_table);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString());
                // The default covers only a missing value; a value stored as a number or
                // multi-string fails the string cast, which the catch turns into false with an
                // empty buffer.
                buffer = (string)key_read.GetValue(name, "");       // 2014/03/26 Modify 生文字列にエンコードして返す仕様変更
                // The key object is formatted through RegistryKey.ToString, which prints the key's
                // full name.
                ACLogThread.ServiceWriteEntry(    //20140422項目表示方法変更
                          (int)LtfsMgrLogMessageId.DEBUG_60020,
                          new string[] { string.Format("ReadDeviceTable: key={0}\\{1}, name={2}, value={3}", key_service, subkey_device_table, key_read, buffer) });
            }
            catch (Exception e)
            {
                ACLogThread.ServiceWriteEntry(    //20140422項目表示方法変更
                          (int)LtfsMgrLogMessageId.WARN_60021,
                          new string[] { string.Format("ReadDeviceTable name={0}", name), e.Message });
                buffer = "";
                return false;
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// デバイス個数をレジストリから読み込みバッファに格納します。
        /// NumOfDevicesが格納される場所の指定は、subkeyということなので、読み込んだバッファはsubkey内のvalの引数に格納することに注意
        /// 勉強用のメモ: Machineは搭載個数が不定のマルチスロットなTop Levelのサブキー
        /// キー名称\デバイステーブル名称\値; *付きはサブキー名称
        /// 1. SYSTEM\\CurrentControlSet\\Control\\SESSION Manager\\Environment
        /// 1+. Machine *
        /// 1++.Path
        /// 1++.Path\\LTFS_PATH
        /// 2. SYSTEM\\CurrentControlSet\\services\\LtfsMgr
        /// 2+.Device*
        /// 2++.Device\\drive_letter
        /// 2++.Device\\host
        /// 2++.Device\\bus
        /// 2++.Device\\target
        /// 2++.Device\\lun
        /// 2++.DeviceTable*
        /// 2++.DeviceTable\\NumOfDevice
        /// 3. SYSTEM\\CurrentControlSet\\services\\LtfsMgr\\FSD
        /// 3.FSD* ; DefaultUserComponentが対応することになっているが、ドキュメントの記述は実態と異なる
        /// 3+.FSD\\Start
        /// 3+.FSD\\Description
        /// 3+.FSD\\ErrorControl
        /// 4. SYSTEM\\CurrentControlSet\\services\\LtfsMgr\\usrfsdrv
        /// 4.usrfsdrv*
        /// 4+.usrfsdrv\\Start
        /// 4+.usrfsdrv\\Description
        /// 4+.usrfsdrv\\ErrorControl
        /// 5. SYSTEM\\CurrentControlSet\\services\\LtfsMgr\\LoadAlways
        /// 5.Log*; ドキュメントではログ開始レベルしか対応していないが、それ以外もあるようだ
        /// 5+.Log\\EventLogLevel
        /// 5+.Log\\LogFileLevel
        /// 5+.Log\\LogFileName
        /// 5+.Log\\LogViewLevel
        /// 5+.Log\\LogLtfsMgr
        /// 5+.Log\\DumpPreserveDays
        /// 5+.Log\\DumpPreserveLog
        /// 6. SYSTEM\\CurrentControlSet\\Services\\EventLog\\Application\\LtfsMgr
        /// 6.Application*
        /// 6+.Application\\EventMessageFile
        /// 6+.Application\\TypesSupported
        /// 7. SOFTWARE\\IBM\\LTFS\\Main
        /// 7.Main*
        /// 7+.Main\\KernelModeFSD
        /// 7+.Main\\FilesystemFSD
        /// 7+.Main\\LTFSConfigurator
        /// 7+.Main\\LtfsExe
        /// 7+.Main\\LtfsExeArgPrefix
        /// 7+.Main\\LtfsExeArgSuffix
        /// 7+.Main\\RestoreMode
        /// 7+.Main\\WorkingDirectory
        /// 7+.Main\\WorkDirectory
        /// 7+.Main\\Backend
        /// 8. SOFTWARE\\IBM\\LTFS\\Tools
        /// 8.Tools*
        /// 9. SOFTWARE\\IBM\\LTFS\\Libraries
        /// 9.Libraries*
        /// 10. SOFTWARE\\IBM\\LTFS\\Panels
        /// 10.Panels*
        /// 10+.Panels\\ConfigPanel
        /// 10+.Panels\\MediaPresence
        /// 11. SOFTWARE\\IBM\\LTFS\\Version
        /// 11.Version*
        /// 11+.Version\\LTFS
        /// 11+.Version\\LibLTFS
        /// 11+.Version\\Format
        /// </summary>
        /// <param name="val">デバイス個数</param>
        /// <returns>bool: 正常:true/異常:false</returns>
        public static bool ReadNumOfDevices(out int val)
        {
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            // レジストリの中の1を調べている
            try
            {
                subkey.AppendFormat("{0}\\{1}", key_service, subkey_device_table);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString());
                // Convert.ToInt32 turns a missing value (null) into 0, so a DeviceTable key
                // without NumOfDevices reads as zero devices and still returns true; only a
                // missing key or an unconvertible value fails, also leaving 0.
                val = Convert.ToInt32(key_read.GetValue(context_num_device));
                ACLogThread.ServiceWriteEntry(    //20140422項目表示方法変更
                          (int)LtfsMgrLogMessageId.DEBUG_60020,
                          new string[] { string.Format("ReadNumOfDevices: {0}", val.ToString()) });
            }
            catch (Exception e)
            {
                ACLogThread.ServiceWriteEntry(    //20140422項目表示方法変更
                          (int)LtfsMgrLogMessageId.WARN_60021,
                          new string[] { "ReadNumOfDevices", e.Message });
                val = 0;
                return false;
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// バッファに読み込んだデバイス個数をレジストリに書き込みます。
        /// </summary>
        /// <param name="val">デバイス個数</param>
        /// <returns>bool: 正常:true/異常:false</returns>
        /// 2013/02/06 この関数コール処理を追加 ドライブテーブルのrecognited分懐チェック用にドライブ数を更新する処理
        public static bool WriteNumOfDevices(int val)
        {
            RegistryKey key_write = null;
            StringBuilder subkey = new StringBuilder();

            try
            {
                subkey.AppendFormat("{0}\\{1}", key_service, subkey_device_table);
                // Opened writable but not created: if DeviceTable does not exist the call fails
                // with false. SetValue with an int stores a DWORD.
                key_write = Registry.LocalMachine.OpenSubKey(subkey.ToString(), true);
                key_write.SetValue(context_num_device, val);
                ACLogThread.ServiceWriteEntry(    //20140422項目表示方法変更
                          (int)LtfsMgrLogMessageId.INFO_60005,
                          new string[] { string.Format("WriteNumOfDevices: {0}", val.ToString()) });
            }
            catch (Exception e)
            {
                ACLogThread.ServiceWriteEntry(    //20140422項目表示方法変更
                          (int)LtfsMgrLogMessageId.WARN_60021,
                          new string[] { "WriteNumOfDevices", e.Message });
                val = 0;
                return false;
            }
            finally
            {
                if (key_write != null)
                {
                    key_write.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// デバイステーブルx番のホスト、バス、ターゲット、LUN、ドライブレター値を読み込む
        /// </summary>
        /// <param name="x">デバイステーブル</param>
        /// <param name="host">ホスト</param>
        /// <param name="bus">バス</param>
        /// <param name="target">ターゲット</param>
        /// <param name="lun">LUN</param>
        /// <param name="letter">ドライブレター</param>
        /// <returns>bool: 正常:true/異常:false</returns>
        /// ドライブテーブルのrecognited分だけ繰り返し呼ばれて個々のドライブレター情報を読み込む
        public static bool ReadDeviceX(int x, out int host, out int bus, out int target, out int lun, out StringBuilder letter)
        {
            RegistryKey key_read = null;
            StringBuilder subdevice = new StringBuilder(key_service);

            // Path is the service key, DeviceTable, then Device plus the index; x = 2 opens the
            // Device2 subkey.
            subdevice.AppendFormat("\\{0}\\{1}{2}", subkey_device_table, context_device, x);
            // Created before the try so the caller always receives a builder; it stays empty on
            // failure.
            letter = new StringBuilder();
            try
            {
                ACLogThread.ServiceWriteEntry(    //20140422項目表示方法変更
                          (int)LtfsMgrLogMessageId.DEBUG_60020,
                          new string[] { subdevice.ToString() });
                key_read = Registry.LocalMachine.OpenSubKey(subdevice.ToString());
                // A missing numeric value becomes 0 through Convert.ToInt32(null), so a partly
                // filled entry still succeeds; only a missing subkey or unconvertible value takes
                // the failure path, where host, bus, target and lun are all set to -1.
                host = Convert.ToInt32(key_read.GetValue(context_device_host));
                bus = Convert.ToInt32(key_read.GetValue(context_device_bus));
                target = Convert.ToInt32(key_read.GetValue(context_device_target));
                lun = Convert.ToInt32(key_read.GetValue(context_device_lun));
                // drive_table_x.drive_letter
                letter.Append(key_read.GetValue(context_device_drive_letter, "").ToString());
            }
            catch (Exception e)
            {
                ACLogThread.ServiceWriteEntry(    //20140422項目表示方法変更
                          (int)LtfsMgrLogMessageId.WARN_60021,
                          new string[] { string.Format("RadDevice{0}", x), e.Message });
                host = -1;
                bus = -1;
                target = -1;
                lun = -1;
                return false;
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// デバイステーブルx番にホスト、バス、ターゲット、LUN、ドライブレターを書き込む
        /// </summary>
        /// <param name="x">デバイステーブル</param>
        /// <param name="dt">ドライブテーブル</param>
        /// <returns>bool: 正常:true/異常:false</returns>
        public static bool WriteDeviceX(int x, DriveTable dt)
        {
            RegistryKey key_write = null;
            StringBuilder subdevice = new StringBuilder(key_service);

            subdevice.AppendFormat("\\{0}\\{1}{2}", subkey_device_table, context_device, x);
            try
            {
                // CreateSubKey opens the entry if present or creates it, so rewriting an index
                // overwrites its values in place. NumOfDevices is not touched here, so a new index
                // is only visited by the counting loops after WriteNumOfDevices raises the count.
                key_write = Registry.LocalMachine.CreateSubKey(subdevice.ToString());
                // Values are written one by one, so if one SetValue throws (for example on a null
                // value), those already written stay in the registry while false is returned.
                key_write.SetValue(context_device_host, dt.host);
                key_write.SetValue(context_device_bus, dt.bus);
                key_write.SetValue(context_device_target, dt.target);
                key_write.SetValue(context_device_lun, dt.lun);
                key_write.SetValue(context_device_drive_letter, dt.drive_letter);
                StringBuilder val = new StringBuilder();
                // Vendor and model are joined with a single space into the one ID value, e.g.
                // vendor ABC and model XYZ give "ABC XYZ".
                val.AppendFormat("{0} {1}", dt.vendorName, dt.modelName);
                key_write.SetValue(context_device_ID, val.ToString());
                key_write.SetValue(context_device_serial, dt.driveSerial);
                key_write.SetValue(context_device_firmware, dt.firmwareVersion);
                key_write.SetValue(context_device_drive_state, dt.drive_state);
                key_write.SetValue(context_device_UUID, dt.UUID);
                key_write.SetValue(context_device_volume_name, dt.volume_name);
                key_write.SetValue(context_device_volume_serial, dt.volume_serial);
                key_write.SetValue(context_device_inconsistency_reason, dt.inconsistency_reason);       // 2012/11/9 Add
                ACLogThread.ServiceWriteEntry(    //20140422項目表示方法変更
                          (int)LtfsMgrLogMessageId.INFO_60005,
                          new string[] { string.Format("WriteDevice{0}: {1}.{2}.{3}.{4} {5}: ID={6}, serial={7}, firmware={8}, state={9}, UUID={10}, volume={11}, volser={12}, consistency={13}",
                                       x, dt.host, dt.bus, dt.target, dt.lun,
                                       dt.drive_letter, val.ToString(), dt.driveSerial,
                                       dt.firmwareVersion, dt.drive_state, dt.UUID,
                                       dt.volume_name, dt.volume_serial, dt.inconsistency_reason) });     // 2013/2/26 Modify
            }
            catch (Exception e)
            {
                ACLogThread.ServiceWriteEntry(    //20140422項目表示方法変更
                          (int)LtfsMgrLogMessageId.WARN_60021,
                          new string[] { string.Format("WriteDevice{0} {1}.{2}.{3}.{4}", x, dt.host, dt.bus, dt.target, dt.lun), e.Message });
                return false;
            }
            finally
            {
                if (key_write != null)
                {
                    key_write.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// デバイステーブルｘ番を削除
        /// </summary>
        /// <param name="x">デバイステーブル</param>
        /// <returns>bool: 正常:true/異常:false</returns>
        static bool DeleteDeviceX(int x)
        {
            StringBuilder subdevice = new StringBuilder();

            subdevice.AppendFormat("{0}\\{1}\\{2}{3}",
                                    key_service, subkey_device_table, context_device, x);
            try
            {
                ACLogThread.ServiceWriteEntry(    //20140422項目表示方法変更
                          (int)LtfsMgrLogMessageId.DEBUG_60020,
                          new string[] { string.Format("DeleteDeviceX: subkey={0}", subdevice.ToString()) });
                // Removes the entry subkey and everything below it; a missing subkey makes
                // DeleteSubKeyTree throw, which is logged and returns false.
                Registry.LocalMachine.DeleteSubKeyTree(subdevice.ToString());
            }
            catch (Exception e)
            {
                ACLogThread.ServiceWriteEntry(    //20140422項目表示方法変更
                          (int)LtfsMgrLogMessageId.WARN_60021,
                          new string[] { string.Format("DeleteDevice{0}({1}))", x, subdevice.ToString()), e.Message });
                return false;
            }
            return true;
        }

        /// <summary>
        /// デバイステーブルを削除
        /// </summary>
        /// <returns>bool: 正常:true/異常:false</returns>
        public static bool DeleteDeviceAll()
        {
            int devices;
            // The stored count bounds the loop, so entries at or above it are left alone, and
            // NumOfDevices itself is not reset here.
            if (!RegistryAccess.ReadNumOfDevices(out devices))
                return false;
            for (int i = 0; i < devices; i++)
            {
                // Stops at the first index that cannot be deleted, so a gap in the numbering ends
                // the deletion early and later entries remain.
                if (!DeleteDeviceX(i))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// デバイステーブルx番の内部情報を読み込む
        /// 水平展開するときには、GUTオブジェクトの中で外部ドライブ名の先頭1文字抜き取る方法は安定しない点に注意
        /// 2013/02/06 レジストリから読み込む関数に分割した
        /// </summary>
        /// <param name="x">デバイステーブル</param>
        /// <param name="dt">ドライブテーブル</param>
        /// <returns>bool: 正常:true/異常:false</returns>
        public static bool ReadAndSetDeviceInternal(int x, DriveTable dt)
        {
            RegistryKey key_read = null;
            StringBuilder subdevice = new StringBuilder(key_service);

            subdevice.AppendFormat("\\{0}\\{1}{2}", subkey_device_table, context_device, x);
            try
            {
                ACLogThread.ServiceWriteEntry(    //20140422項目表示方法変更
                          (int)LtfsMgrLogMessageId.DEBUG_60020,
                          new string[] { subdevice.ToString() });
                key_read = Registry.LocalMachine.OpenSubKey(subdevice.ToString());
                // Missing values get defaults: state -1, empty strings and inconsistency reason 0;
                // these cover only absent values, while a missing subkey or unconvertible value
                // makes the whole read return false.
                dt.drive_state = Convert.ToInt32(key_read.GetValue(context_device_drive_state, -1));
                dt.UUID = key_read.GetValue(context_device_UUID, "").ToString();
                dt.volume_name = key_read.GetValue(context_device_volume_name, "").ToString();
                dt.volume_serial = key_read.GetValue(context_device_volume_serial, "").ToString();
                dt.inconsistency_reason = Convert.ToInt32(key_read.GetValue(context_device_inconsistency_reason, 0));   // 2012/11/9 Add
            }
            catch (Exception e)
            {
                ACLogThread.ServiceWriteEntry(    //20140422項目表示方法変更
                          (int)LtfsMgrLogMessageId.WARN_60021,
                          new string[] { string.Format("RadAndSetDeviceInternal{0}", x), e.Message });
                return false;
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// 指定したドライブの状態を取得
        /// </summary>
        /// <param name="drive_letter">ドライブレター</param>
        /// <param name="drive_state">ドライブの状態</param>
        /// <returns>正常：true,異常：false</returns>
        public static bool GetDriveState(string drive_letter, out int drive_state)
        {
            // Zero is the output whenever no entry matches or an error occurs, so callers must use
            // the return value, not drive_state, to tell a found drive from a missing one.
            drive_state = 0;
            int nNumOfDevices;

            //全デバイスの個数を取得する
            if (ReadNumOfDevices(out nNumOfDevices))
            {
                RegistryKey key_read = null;
                StringBuilder subdevice;
                // Linear scan over the counted entries; the first entry whose stored letter
                // matches wins, and any later entry with the same letter is never reached.
                for (int nDevice = 0; nDevice < nNumOfDevices; nDevice++)
                {
                    key_read = null;
                    subdevice = new StringBuilder(key_service);
                    subdevice.AppendFormat("\\{0}\\{1}{2}", subkey_device_table, context_device, nDevice);
                    try
                    {
                        ACLogThread.ServiceWriteEntry(    //20140422項目表示方法変更
                                  (int)LtfsMgrLogMessageId.DEBUG_60020,
                                  new string[] { subdevice.ToString() });
                        key_read = Registry.LocalMachine.OpenSubKey(subdevice.ToString());

                        // Only the argument is upper-cased: passing "l" matches a stored "L", but
                        // a stored lower-case letter never matches. A null drive_letter throws
                        // here and is reported as failure.
                        if (key_read.
                                GetValue(context_device_drive_letter, "").ToString() ==
                            drive_letter.ToUpper())
                        {
                            // A missing state value converts to 0 and still counts as found.
                            drive_state = Convert.ToInt32(key_read.GetValue(context_device_drive_state));
                            return (true);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure on any single entry, such as a missing DeviceN subkey, ends
                        // the whole scan with false instead of moving to the next index.
                        ACLogThread.ServiceWriteEntry(    //20140422項目表示方法変更
                                    (int)LtfsMgrLogMessageId.WARN_60021,
                                    new string[] { "GetDriveState", e.Message });
                        return (false);
                    }
                    finally
                    {
                        if (key_read != null)
                        {
                            key_read.Close();
                        }
                    }
                }
            }
            return false;   // ドライブが認識されているか取得できなかったので呼び出し側では削除処理が必要
        }

        /// <summary>
        /// ログレベルを取得
        /// </summary>
        /// <param name="eventlog_level">イベントログレベル</param>
        /// <param name="logfile_level">ログファイルレベル</param>
        /// <param name="logview_level">ログビューレベル</param>
        /// <param name="nLogLevelHighest">ログレベルの最高値</param>
        /// <returns>正常：true,異常：false</returns>
        /// 2013/02/15 NuLog版とアルゴリズムを等価にした NuLog版ではフィルタなしスロット非存在時に察しがつくようになっているが,そこまではやっていない 
        /// 2014/03/22 ログ情報にチェックレベルで保存されているValueを追加で読み込む
        public static bool GetLogLevel(out int eventlog_level, out int logfile_level, out int logview_level, out int nLogLevelHighest,
            out int nCheckLogLevel)
        {
            bool result = false;
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            // Defaults are assigned before the try so every output is defined even when the Log
            // key is missing.
            eventlog_level = (int)LOG_LEVEL.ERROR;
            logfile_level = (int)LOG_LEVEL.ERROR;
            logview_level = (int)LOG_LEVEL.ERROR;
            nLogLevelHighest = (int)LOG_LEVEL.ERROR;
            nCheckLogLevel = (int)LOG_CHECK_LEVEL.NONE;

            try
            {
                subkey.AppendFormat("{0}\\{1}", key_service, subkey_log);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString());
                // The (int) casts require DWORD values; a string-typed value throws, result stays
                // false, and levels read before it keep their new values while the rest keep the
                // defaults.
                eventlog_level = (int)key_read.GetValue(context_eventlog_level, (int)LOG_LEVEL.ERROR);
                logfile_level = (int)key_read.GetValue(context_logfile_level, (int)LOG_LEVEL.ERROR);
                logview_level = (int)key_read.GetValue(context_logview_level, (int)LOG_LEVEL.ERROR);
                nCheckLogLevel = (int)key_read.GetValue(context_check_loglevel, (int)LOG_CHECK_LEVEL.NONE);
                result = true;
            }
            catch
            {
                result = false;
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }

            // 2013/02/27 Add nLogLevelHighest 処理追加
            nLogLevelHighest = eventlog_level < logfile_level ? logfile_level : eventlog_level;
            nLogLevelHighest = nLogLevelHighest < logview_level ? logview_level : nLogLevelHighest;

            return result;
        }

        /// <summary>
        /// 最大ログレベルを取得
        /// </summary>
        /// <param name="log_level">取得ログレベル</param>
        /// <returns>正常：true,異常：false</returns>
        public static bool GetMaxLogLevel(out int log_level)
        {
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();

            // デフォルト値のエラーに設定(欠落対策)
            log_level = (int)LOG_LEVEL.ERROR;

            try
            {
                subkey.AppendFormat("{0}\\{1}", key_service, subkey_log);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString());

                // 同時もしくは片方のみ欠落
                int eventlog_level;
                // The result only goes up from ERROR: each level replaces it only when larger, and
                // a missing value reads as LOG_LEVEL.NONE, which raises it only if NONE compares
                // higher. With values 3 and 5 and the third missing, the result is 5 unless ERROR
                // or NONE is higher.
                if (log_level < (eventlog_level = (int)key_read.GetValue(context_eventlog_level, (int)LOG_LEVEL.NONE)))
                    log_level = eventlog_level;

                int logfile_level;
                if (log_level < (logfile_level = (int)key_read.GetValue(context_logfile_level, (int)LOG_LEVEL.NONE)))
                    log_level = logfile_level;

                int logview_level;
                if (log_level < (logview_level = (int)key_read.GetValue(context_logview_level, (int)LOG_LEVEL.NONE)))
                    log_level = logview_level;
            }
            catch
            {
                // On failure log_level keeps the highest level read so far, starting from ERROR;
                // GetLtfsMgrLogLevel relies on that value even though it ignores this return.
                return false;
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
            return true;
        }

        /// <summary>
        ///  ログファイル名称を取得
        /// </summary>
        /// 2013/03/09 NuLog版に対応した処理に作り直した
        /// <returns>作成するファイルパス</returns>
        public static string GetLogFileName()
        {
            string buffer;
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            try
            {
                subkey.AppendFormat("{0}\\{1}", key_service, subkey_log);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString());
                // A missing key returns the fixed fallback path, but a key without LogFileName
                // returns an empty string, so callers can receive either.
                buffer = (string)key_read.GetValue(context_logfile_name, "");
            }
            catch
            {
                return ("C:\\LogFile.csv");      // デフォルト値
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
            return buffer;
        }

        /// <summary>
        /// ログダンプ保存日数を取得
        /// </summary>
        /// <param name="days">ログダンプ保存日数</param>
        /// <returns>正常：true,異常：false</returns>
        public static bool GetDumpPreserveDays(out int days)
        {
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            days = 0;

            try
            {
                subkey.AppendFormat("{0}\\{1}", key_service, subkey_log);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString());
                // A missing value gives 0 with true; a missing key or unconvertible value gives 0
                // with false.
                days = Convert.ToInt32(key_read.GetValue(context_dump_file, 0));
            }
            catch
            {
                return false;
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// 全体ログ保存先フォルダを取得
        /// </summary>
        /// <param name="name">LogFilePath</param>
        /// <returns>正常：true,異常：false</returns>
        public static bool GetLogFilePath(out string name)
        {
            name = "";
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            try
            {
                subkey.AppendFormat("{0}\\{1}", key_service, subkey_log);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString());
                // An absent value gives an empty string with true; a non-string value fails the
                // cast and returns false with name still empty.
                name = (string)key_read.GetValue(context_logfile_path, "");
            }
            catch
            {
                return false;
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// ログレベルを取得
        /// </summary>
        /// <param name="nLogLevelLtfsMgr">LtfsMgrのログレベル</param>
        /// <returns>正常：true,異常：false</returns>
        /// 2013/02/15 NuLog版とアルゴリズムを等価にした 
        public static bool GetLtfsMgrLogLevel(out int nLogLevelLtfsMgr)
        {
            bool result = false;
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            int log_level = (int)LOG_LEVEL.ERROR;
            // 最大ログレベルでデフォルト値を設定
            GetMaxLogLevel(out log_level);
            nLogLevelLtfsMgr = log_level;

            try
            {
                subkey.AppendFormat("{0}\\{1}", key_service, subkey_log);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString());
                // The (int) cast needs a DWORD; an absent value yields the maximum general level
                // as default.
                nLogLevelLtfsMgr = (int)key_read.GetValue(context_logltfsmgr_level, log_level);
                result = true;
            }
            catch
            {
                nLogLevelLtfsMgr = log_level;   // 異常発生の時はデフォルト値を設定
                result = false;
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// ログ出力対象からフィルタして除外する文字列の配列を取得する
        /// </summary>
        /// <param name="astrLogFilterOut">除外する文字列の配列</param>
        /// <returns>正常：true,異常：false</returns>
        /// 2014/03/22 Add 対象外の場合はnull配列で返す
		public static bool GetLogFilterOut(out string[] astrLogFilterOut)
		{
            RegistryKey key_read = null;
            // Set before the try so the out value is null on every failure path.
            astrLogFilterOut = null;

            try
            {
                StringBuilder subkey = new StringBuilder();

                subkey.AppendFormat("{0}\\{1}", key_service, subkey_log);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString());

                // Expects a multi-string value; a missing value leaves null and still returns
                // true, meaning nothing is filtered out, while any other value type fails the cast
                // and returns false.
                astrLogFilterOut = (string[])key_read.GetValue(context_log_filterout, null);
			}
			catch
			{
				return false;
			}
			finally
			{
				if (key_read != null)
				{
                    key_read.Close();
				}
			}
			return true;
        }

        /// <summary>
        /// ドライブインターフェイスを取得
        /// </summary>
        /// <returns>drive_interface</returns>
        public static string GetDriveInterface()
        {
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            try
            {
                subkey.AppendFormat("{0}\\{1}", key_application, subkey_lib);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString());
                // A key without the value returns null, not an empty string; only a missing key
                // reaches the catch. Because only NullReferenceException is caught, a non-string
                // value's InvalidCastException reaches the caller.
                return (string)key_read.GetValue(context_drive_interface);
            }
            catch (NullReferenceException)
            {
                return "";
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
        }

        /// <summary>
        /// LtfsExeを取得
        /// </summary>
        /// <returns>LtfsExe</returns>
        public static string GetLtfsExe(out string strArgPrefix, out string strArgSuffix)
        {
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            // Initialized first so both out parameters are empty strings when the key is missing
            // and the catch returns.
            strArgPrefix = "";
            strArgSuffix = "";
            try
            {
                subkey.AppendFormat("{0}\\{1}", key_application, subkey_main);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString());
                // Has no default and can be null, unlike the prefix and suffix below.
                string strReturn = (string)key_read.GetValue(context_ltfs_exe);
                strArgPrefix = (string)key_read.GetValue(context_ltfs_exe_arg_prefix, "");
                strArgSuffix = (string)key_read.GetValue(context_ltfs_exe_arg_suffix, "");
                return strReturn;
            }
            catch (NullReferenceException)
            {
                return "";
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
        }


        /// <summary>
        /// WorkDirectoryを取得
        /// </summary>
        /// <returns>WorkDirector</returns>
        public static string GetWorkDirectory(out string strWorkingDir)
        {
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            strWorkingDir = "";
            try
            {
                subkey.AppendFormat("{0}\\{1}", key_application, subkey_main);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString());
                string strReturn = (string)key_read.GetValue(context_work_dir, "");
                strWorkingDir = (string)key_read.GetValue(context_working_dir, "");
                return strReturn;
            }
            catch (NullReferenceException)
            {
                // Used only when the key is missing, with strWorkingDir left empty; a key that
                // lacks WorkDirectory returns an empty string instead.
                return "C:\\tmp\\ltfs";    // デフォルト値
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
        }

        /// <summary>
        /// Backendを取得
        /// </summary>
        /// <returns>Backend</returns>
        public static string GetBackend()
        {
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            try
            {
                subkey.AppendFormat("{0}\\{1}", key_application, subkey_main);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString());
                return (string)key_read.GetValue(context_backend);
            }
            catch (NullReferenceException)
            {
                // Returned only when the Main key itself is missing; a present key without Backend
                // yields null.
                return "scsilib";
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
        }

        /// <summary>
        /// ConfigPanelを取得
        /// </summary>
        /// <returns>ConfigPanel</returns>
        public static string GetConfigPanel()
        {
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            try
            {
                subkey.AppendFormat("{0}\\{1}", key_application, subkey_panel);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString());
                // Null when the value is absent; an empty string only when the Panels key is
                // missing.
                return (string)key_read.GetValue(context_config_panel);
            }
            catch (NullReferenceException)
            {
                return "";
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
        }

        /// <summary>
        /// MediaPresenceを設定
        /// 1: カートリッジをドライブ装填したか、前回処理で装填した可能性のある時は、この設定値フラグを単一メディア処理パネルのは1を設定する
        /// 0: 以下の2つは前回処理で装填した可能性のあるメディアが無いと見込めたので構成管理パネルからの操作が可能に設定する
        /// 1) カートリッジを装填していない時に工場モードでイジェクト命令が発行された時(第1の装填メディア数チェック)
        /// 2) 単一メディア装填状態でメディアを取り出した時(第2の装填メディア数チェック)
        /// 2020/05/18 Change ビルドエラー回避 presenceの型をInt->Boolにする
        /// </summary>
        public static void SetMediaPresence(bool presence)
        {
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            try
            {
                subkey.AppendFormat("{0}\\{1}", key_application, subkey_panel);
                // Opened writable but never created, so with no Panels key nothing is written; the
                // error is only logged at debug level and the caller gets no indication.
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString(), true);
                // Stored as a DWORD of 1 or 0, since the registry has no boolean value type.
                key_read.SetValue(context_media_presence, presence ? 1 : 0);
            }
            catch (Exception e)
            {
                ACLogThread.ServiceWriteEntry((int)LtfsMgrLogMessageId.DEBUG_60020, new string[] { string.Format("SetMediaPresence - {0}", e.Message) });
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
        }

        /// <summary>
        /// ログインユーザを取得
        /// </summary>
        /// <returns>Login User名称</returns>
        public static string GetLoginUser()
        {
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            string retStr = "";
            try
            {
                subkey.AppendFormat("{0}\\{1}", key_application, subkey_panel);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString());
                // Stays empty on any failure, but becomes null when the key exists without
                // LoginUser.
                retStr = (string)key_read.GetValue(context_login_user);
            }
            catch (Exception e)
            {
                ACLogThread.ServiceWriteEntry((int)LtfsMgrLogMessageId.DEBUG_60020, new string[] { string.Format("GetLoginUser - {0}", e.Message) });
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
            return retStr;
        }

        /// <summary>
        /// Login Userを設定
        /// </summary>
        public static void SetLoginUser(string user)
        {
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            try
            {
                subkey.AppendFormat("{0}\\{1}", key_application, subkey_panel);
                // Like SetMediaPresence, the existing key is opened for writing and not created,
                // and a failure is only logged.
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString(), true);
                key_read.SetValue(context_login_user, user);
            }
            catch (Exception e)
            {
                ACLogThread.ServiceWriteEntry((int)LtfsMgrLogMessageId.DEBUG_60020, new string[] { string.Format("SetLoginUser - {0}", e.Message) });
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
        }

        /// <summary>
        /// LTFSバージョンを設定
        /// </summary>
        public static void SetLtfsVersion(string version)
        {
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            try
            {
                subkey.AppendFormat("{0}\\{1}", key_application, subkey_version);
                // Writes the given string under Version; a missing Version key leaves it unwritten
                // with only a debug log entry.
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString(), true);
                key_read.SetValue(context_ltfs, version);
            }
            catch (Exception e)
            {
                ACLogThread.ServiceWriteEntry((int)LtfsMgrLogMessageId.DEBUG_60020, new string[] { string.Format("SetLtfsVersion - {0}", e.Message) });
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
        }

        /// <summary>
        /// ライブラリバージョンを設定
        /// </summary>
        public static void SetLibraryVersion(string version)
        {
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            try
            {
                subkey.AppendFormat("{0}\\{1}", key_application, subkey_version);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString(), true);
                // Same pattern as SetLtfsVersion, writing the LibLTFS value of the Version key.
                key_read.SetValue(context_libltfs, version);
            }
            catch (Exception e)
            {
                ACLogThread.ServiceWriteEntry((int)LtfsMgrLogMessageId.DEBUG_60020, new string[] { string.Format("SetLtfsVersion - {0}", e.Message) });
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
        }

        /// <summary>
        /// フォーマットバージョンを設定
        /// </summary>
        public static void SetFormatVersion(string version)
        {
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            try
            {
                subkey.AppendFormat("{0}\\{1}", key_application, subkey_version);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString(), true);
                // Same pattern again for the Format value; nothing is returned, so a failed write
                // is visible only in the log.
                key_read.SetValue(context_format, version);
            }
            catch (Exception e)
            {
                ACLogThread.ServiceWriteEntry((int)LtfsMgrLogMessageId.DEBUG_60020, new string[] { string.Format("SetFormatVersion - {0}", e.Message) });
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
        }


        /// <summary>
        /// LtfsMgrのログレベル群を取得
        /// </summary>
        /// <param name="roDictLogLevel">取得ログレベル群</param>
        /// <returns>正常：true,異常：false</returns>
        public static bool GetLtfsMgrLogLevel(ref Dictionary<string, int> roDictLogLevel)
        {
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();

            try
            {
                // Cleared before anything is read, so on failure the dictionary is left empty or
                // holding only the entries read before the error.
                roDictLogLevel.Clear();

                // Reads the LtfsMgr subkey below Log, a separate key from the single LogLtfsMgr
                // value read by the other overload.
                subkey.AppendFormat("{0}\\{1}\\{2}", key_service, subkey_log, "LtfsMgr");
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString());

                foreach (string name in key_read.GetValueNames())
                {
                    // Every value name under the key becomes an entry; each value must be a DWORD,
                    // and a value of another type ends the read with false. A missing key also
                    // gives false with an empty dictionary.
                    roDictLogLevel[name] = (int)key_read.GetValue(name, 0);
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
            return true;
        }


        /// <summary>
        /// サービス起動時の余裕時間を取得
        /// </summary>
        /// 2014/05/20 Add ACSF-3149対応で自動リトライ構造に変更したためカウンターフリーズが解除されたので起動時の余裕時間の設定値はレジストリで制御できるように移動
        /// <returns>正常：余裕時間（秒）,異常：0</returns>
        public static int GetDelayOnServiceStart()
        {
            int nDelayOnServiceStart = 0;
            RegistryKey key_read = null;
            StringBuilder subkey = new StringBuilder();
            try
            {
                // Read from the Log subkey, not Main; any failure, including a non-DWORD value or
                // a missing key, returns 0.
                subkey.AppendFormat("{0}\\{1}", key_service, subkey_log);
                key_read = Registry.LocalMachine.OpenSubKey(subkey.ToString());
                nDelayOnServiceStart = (int)key_read.GetValue(context_delay_on_service_start, 0);
            }
            catch
            {
                nDelayOnServiceStart = 0;
            }
            finally
            {
                if (key_read != null)
                {
                    key_read.Close();
                }
            }
            return (nDelayOnServiceStart);
        }
    }
}
