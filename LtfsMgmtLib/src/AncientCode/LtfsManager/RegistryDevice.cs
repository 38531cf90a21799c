/*
 * Keeps the registry's device table in line with a list of DriveTable entries. UpdateDeviceEntries
 * takes a named system mutex, reads each stored entry by index and passes it to
 * RegistryAccess.ReadAndSetDeviceInternal along with any DriveTable that has the same host, bus,
 * target and lun. It then deletes all entries, writes the list back in its own order and stores
 * the new count. The other static methods are thin wrappers over RegistryAccess for the count and
 * for one entry by index.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;

namespace LtfsMgmtLib.AncientCode.LtfsManager
{
    class RegistryDevice
    {
        private const string device = "Device";
        /// <summary>
        /// Named mutexes are visible across processes, so any code opening a mutex of this name is
        /// serialized with UpdateDeviceEntries.
        /// </summary>
        const string MutexDeviceX = "LinearTapeFileSystem_DeviceTable_DeviceX";

        public RegistryDevice()
        {

        }

        public static int GetNumOfDevices()
        {
            int num = 0;
            RegistryAccess.ReadNumOfDevices(out num);

            return num;
        }

        public static void SetNumOfDevices(int value)
        {
            RegistryAccess.WriteNumOfDevices(value);
        }

        /// <summary>
        /// On success drive_letter comes from the returned builder. On false, drive_letter is left
        /// untouched, while the four address fields hold whatever ReadDeviceX assigned to its out
        /// arguments, since C# requires out arguments to be assigned before the call returns.
        /// </summary>
        public static bool ReadDeviceEntry(int num, ref DRIVE_TABLE_REGISTRY dtc)
        {
            StringBuilder sb;

            if (false == RegistryAccess.ReadDeviceX(num,
                out dtc.host, out dtc.bus, out dtc.target, out dtc.lun, out sb))
            {
                return false;
            }

            dtc.drive_letter = sb.ToString();

            return true;
        }

        public static bool UpdateDeviceEntries(ArrayList DriveTableArray)
        {
            // Created with initiallyOwned false, so ownership is taken only by WaitOne below and
            // given back in the finally.
            Mutex mutex = new Mutex(false, MutexDeviceX);

            try
            {
                mutex.WaitOne();

                // The count is read inside the lock so it matches the entries read in the loop.
                int numbefo = GetNumOfDevices();
                ACLogThread.ServiceWriteEntry((int)ACLogThread.EVENT_L3.REGISTRY_NUM_OF_DEVICE,
                                              String.Format("UpdateDeviceEntries {0}->{1}",
                                              numbefo, DriveTableArray.Count));
                
                // 1. get current entries

                for (int i = 0; i < numbefo; i++)
                {
                    DRIVE_TABLE_REGISTRY dtr = new DRIVE_TABLE_REGISTRY();
                    // An unreadable entry aborts the whole update before anything is deleted,
                    // leaving the stored table as it was.
                    if (false == ReadDeviceEntry(i, ref dtr))
                        return false;

                    // 2. read deviceX recreated

                    for (int j = 0; j < DriveTableArray.Count; j++)
                    {
                        DriveTable current = (DriveTable)DriveTableArray[j];
                        // Entries match on the four-part address only, and the first matching
                        // DriveTable wins. Stored entries with no match in the new list are
                        // dropped by the delete that follows.
                        if (current.host == dtr.host &&
                            current.bus == dtr.bus &&
                            current.target == dtr.target &&
                            current.lun == dtr.lun)
                        {
                            RegistryAccess.ReadAndSetDeviceInternal(i, current);
                            break;
                        }
                    }
                }
                
                // 3. delete device entries

                if (false == RegistryAccess.DeleteDeviceAll())
                    return false;

                // 4. write device entries system new

                for (int i = 0; i < DriveTableArray.Count; i++)
                {
                    DriveTable dt = (DriveTable)DriveTableArray[i];

                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("{0} {1}", dt.vendorName, dt.modelName);

                    // The list index becomes the entry number, so entries are renumbered in list
                    // order; for example, a list of three is written as entries 0, 1 and 2.
                    if (false == RegistryAccess.WriteDeviceX(i, dt))
                    {

                        return false;
                    }
                }

                // 5. write registry of NumOfDevice

                if (false == RegistryAccess.WriteNumOfDevices(DriveTableArray.Count))
                {
                    return false;
                }
            }

            finally
            {
                mutex.ReleaseMutex();
                mutex.Close();
            }

            return true;
        }

        /// <summary>
        /// True only when all four address parts and drive_letter match. string.CompareTo is
        /// culture-sensitive, and a null drive_letter on dt1 throws NullReferenceException.
        /// </summary>
        public static bool CompareRegistryContext(DriveTable dt1, DriveTable dt2)
        {
            if (dt1.host == dt2.host && dt1.bus == dt2.bus && dt1.target == dt2.target &&
                dt1.lun == dt2.lun && 0 == dt1.drive_letter.CompareTo(dt2.drive_letter))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
