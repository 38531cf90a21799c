/*
 * Finds SCSI logical units under HKLM\HARDWARE\DEVICEMAP\Scsi and reads their address, serial
 * number and identifier. ListAllScsiKeys walks the port, bus, target and logical unit levels and
 * returns one full key path per unit. SetSCSIDevice then parses the four address numbers out of
 * such a path, reads SerialNumber and Identifier from that key, and logs the result.
 * GetSCSIAddress copies the parsed numbers out once SetSCSIDevice has returned true.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using System.Text;

namespace LtfsMgmtLib.AncientCode.LtfsManager
{
    class SCSIDevice
    {
        public const string DEVICE_SERCH_PATH = "HARDWARE\\DEVICEMAP\\Scsi";
        private string registry_key = "";
        private const string KEY_HOST = "Scsi Port ";
        private const string KEY_BUS = "Scsi Bus ";
        private const string KEY_TARGET = "Target Id ";
        private const string KEY_LUN = "Logical Unit Id ";
        /// <summary>
        /// Parsed from the key path by SetSCSIDevice; -1 for any part whose label was not found.
        /// </summary>
        public int host;
        public int bus;
        public int target;
        public int lun;
        public string DriveSerial;
        public string Product;

        public SCSIDevice()
        {
        }

        public void GetSCSIAddress(out SCSI addr)
        {
            addr.host = host;
            addr.bus = bus;
            addr.target = target;
            addr.lun = lun;
        }

        /// <summary>
        /// Returns false when any address part is missing or either registry value is absent;
        /// fields set before the failing step keep their values. If the text between a label and
        /// its backslash is not an integer, Convert.ToInt32 throws, and that exception leaves this
        /// method because parsing runs before the try block.
        /// </summary>
        public bool SetSCSIDevice(string key)
        {
            RegistryKey reg;
            Object obj_value;
            this.registry_key = key;

            host = GetValueForKey(key, KEY_HOST, "\\");
            bus = GetValueForKey(key, KEY_BUS, "\\");
            target = GetValueForKey(key, KEY_TARGET, "\\");
            // The logical unit is the last path segment, so its number runs to the end of the key
            // instead of to a backslash.
            lun = GetValueForKey(key, KEY_LUN, "");

            if (host == -1 ||
                bus == -1 ||
                target == -1 ||
                lun == -1)
            {
                return false;
            }

            //レジストリからDrive Serialを取得
            reg = Registry.LocalMachine.OpenSubKey(key);
            try
            {
                obj_value = reg.GetValue("SerialNumber");
                if (obj_value == null)
                {
                    return false;
                }
                this.DriveSerial = obj_value.ToString();

                obj_value = reg.GetValue("Identifier");
                if (obj_value == null)
                {
                    return false;
                }
                this.Product = obj_value.ToString();
            }
            catch (Exception ex)
            {
                //Regsitory item not found that it is described with EventsMessageFile.
                //60021:%1 
                ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_EXCEPTION, ex.Message);//ERR
                return false;
            }
            finally
            {
                reg.Close();
            }

            //60023:[INF] detect lto(%1 [host]xx [bus]xx [target]xx [lun]xx [serial]xxx [product]xxx
            ACLogThread.ServiceWriteEntry(60023, new object[] { string.Format("{0} {1}.{2}.{3}.{4} {5} {6}", this.registry_key, this.host, this.bus, this.target, this.lun, this.DriveSerial, this.Product) });//ACS

            return true;
        }

        /// <summary>
        /// Returns the integer found between the end of key1 and the next key2, or the end of
        /// buffer when key2 is empty. For ...\Scsi Port 2\Scsi Bus 0\..., key1 "Scsi Port " with
        /// key2 "\" gives 2. Returns -1 when key1 is absent or no key2 follows it.
        /// </summary>
        private int GetValueForKey(string buffer, string key1, string key2)
        {
            int start; //start pos of key1
            int end;    //end pos of key2

            start = buffer.IndexOf(key1);
            if (start == -1)
                return -1;
            start = start + key1.Length;
            if (key2.CompareTo("") == 0)
            {
                end = buffer.Length;
            }
            else if ((end = buffer.IndexOf(key2, start)) == -1)
                return -1;

            return Convert.ToInt32(buffer.Substring(start, end - start));
        }

        /// <summary>
        /// Each level descends only into subkeys whose names contain that level's label, so other
        /// subkeys are skipped. Paths are relative to HKLM, e.g. HARDWARE\DEVICEMAP\Scsi\Scsi Port
        /// 2\Scsi Bus 0\Target Id 3\Logical Unit Id 0, ready to pass to SetSCSIDevice.
        /// </summary>
        public static void ListAllScsiKeys(out ArrayList arrayKeys)
        {
            arrayKeys = new ArrayList();

            RegistryKey RegKeyHost = Registry.LocalMachine.OpenSubKey(SCSIDevice.DEVICE_SERCH_PATH);

            string[] sub_key_name = RegKeyHost.GetSubKeyNames();
            foreach (string host in sub_key_name)
            {

                if (host.IndexOf(KEY_HOST) != -1)
                {
                    StringBuilder pathHost = new StringBuilder();
                    pathHost.AppendFormat("{0}\\{1}", SCSIDevice.DEVICE_SERCH_PATH, host);
                    RegistryKey RegKeyBus = Registry.LocalMachine.OpenSubKey(pathHost.ToString());

                    foreach (string bus in RegKeyBus.GetSubKeyNames())
                    {
                        if (bus.IndexOf(KEY_BUS) != -1)
                        {
                            StringBuilder pathBus = new StringBuilder();
                            pathBus.AppendFormat("{0}\\{1}", pathHost.ToString(), bus);
                            RegistryKey RegKeyTarget = Registry.LocalMachine.OpenSubKey(pathBus.ToString());

                            foreach (string target in RegKeyTarget.GetSubKeyNames())
                            {
                                if (target.IndexOf(KEY_TARGET) != -1)
                                {
                                    StringBuilder pathTarget = new StringBuilder();
                                    pathTarget.AppendFormat("{0}\\{1}", pathBus.ToString(), target);
                                    RegistryKey RegKeyLun = Registry.LocalMachine.OpenSubKey(pathTarget.ToString());
                                    foreach (string lun in RegKeyLun.GetSubKeyNames())
                                    {
                                        if (lun.IndexOf(KEY_LUN) != -1)
                                        {
                                            StringBuilder pathLUN = new StringBuilder();
                                            pathLUN.AppendFormat("{0}\\{1}", pathTarget.ToString(), lun);
                                            arrayKeys.Add(string.Format(pathLUN.ToString()));
                                        }
                                    }
                                    RegKeyLun.Close();
                                }
                            }
                            RegKeyTarget.Close();
                        }
                    }
                    RegKeyBus.Close();
                }
            }
            RegKeyHost.Close();
        }

        /// <summary>
        /// True when the key names a logical unit, the only level SetSCSIDevice can fully parse.
        /// </summary>
        public static bool IsAddress(string key)
        {
            return (key.IndexOf(SCSIDevice.KEY_LUN) == -1 ? false : true);
        }

    }

}
