/*
 * Changes the drive letters of SE drives to match the request's device list. TryLock runs while
 * CMgmtProcessor.ProcessRequest holds the management state's monitor. It compares each listed
 * drive with the device map, rejects letter conflicts, and locks every drive whose letter changes
 * in one call. MainProcess then applies each new letter and fills the request's device list from
 * the whole map. TryLock builds m_roToBeChangedMap and m_roConfigMap, and ReleaseLock and
 * MainProcess read them, so TryLock must run first.
 */
using System.Collections.Generic;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtLib.Requester;
using LtfsMgmtLib.Requests;
using LtfsMgmtRes.Properties;

namespace LtfsMgmtLib.Server.Processors
{
    /// <summary>
    /// Assigns drive letters to SE drives and takes them away.
    /// </summary>
    internal class CConfigureProcessor : CMgmtProcessor
    {
        /// <summary>
        /// Managed devices whose letter the request changes, keyed by dotted SCSI notation; the
        /// same set is locked in TryLock and rewritten in MainProcess.
        /// </summary>
        private Dictionary<string, CLtfsDevice> m_roToBeChangedMap = null;
        /// <summary>
        /// Requested settings keyed by dotted SCSI notation, looked up with the keys of
        /// m_roToBeChangedMap.
        /// </summary>
        private IDictionary<string, CLtfsDeviceInfo> m_roConfigMap = null;

        public static CMgmtProcessor Create()
        {
            return new CConfigureProcessor();
        }

        public new CConfigureRequest Request
        {
            get { return (CConfigureRequest)base.Request; }
        }

        /// <summary>
        /// Locks the drives whose letter changes, after the letter checks the LE configure
        /// processor makes: a letter another drive keeps, or two drives given one letter.
        /// </summary>
        protected override bool TryLock(out CRequesterID roLockOwner)
        {
            m_roToBeChangedMap = new Dictionary<string, CLtfsDevice>();
            m_roConfigMap = CLtfsDeviceInfo.CreateScsiMapFromDeviceList(Request.DeviceList);

            foreach (CLtfsDeviceInfo roConfigInfo in m_roConfigMap.Values)
            {
                CLtfsDevice roManagedDevice;
                // Entries for SCSI addresses the device map doesn't hold are ignored, and so are
                // entries asking for the letter the drive already has.
                if (MgmtState.DeviceMap.TryGetValue(roConfigInfo.DottedScsiNotation, out roManagedDevice) &&
                    !roManagedDevice.DriveLetter.Equals(roConfigInfo.DriveLetter))
                {
                    m_roToBeChangedMap[roManagedDevice.DottedScsiNotation] = roManagedDevice;

                    roManagedDevice = MgmtState.DeviceMap.GetDeviceByDriveLetter(roConfigInfo.DriveLetter);
                    if (!ReferenceEquals(roManagedDevice, null) &&
                        !m_roConfigMap.ContainsKey(roManagedDevice.DottedScsiNotation))
                    {
                        throw CConfigurationException.Create(string.Format(MessageResources.LTFS60231E, roConfigInfo.DriveLetter, roConfigInfo.FriendlyDeviceName, roManagedDevice.FriendlyDeviceName), 1);
                    }
                }
            }

            // Second pass: two changed drives asking for one letter are refused; empty letters are
            // never recorded, so any number of drives may drop their letter at once.
            Dictionary<string, CLtfsDevice> roDriveLetterMap = new Dictionary<string, CLtfsDevice>();
            foreach (string strDottedScsiNotation in m_roToBeChangedMap.Keys)
            {
                string strDriveLetter = m_roConfigMap[strDottedScsiNotation].DriveLetter;
                CLtfsDevice roManagedDevice;
                if (roDriveLetterMap.TryGetValue(strDriveLetter, out roManagedDevice))
                {
                    throw CConfigurationException.Create(string.Format(MessageResources.LTFS60231E, strDriveLetter, m_roToBeChangedMap[strDottedScsiNotation].FriendlyDeviceName, roManagedDevice.FriendlyDeviceName), 1);
                }
                if (0 < strDriveLetter.Length)
                {
                    roDriveLetterMap[strDriveLetter] = m_roToBeChangedMap[strDottedScsiNotation];
                }
            }

            // All changed drives are locked in one call; a false result sends ProcessRequest to
            // the busy fault that names roLockOwner.
            return MgmtState.DeviceLockMap.TryLock(m_roToBeChangedMap.Keys, Request.RequesterID, out roLockOwner);
        }

        protected override void ReleaseLock()
        {
            MgmtState.DeviceLockMap.ReleaseLock(m_roToBeChangedMap.Keys, Request.RequesterID);
        }

        protected override void PreProcess()
        {
            // The drives come from the request's device list, not from its drive letter.
        }

        protected override void MainProcess()
        {
            // A throw here leaves the later drives unchanged and skips the report below;
            // ProcessRequest records the exception as LastFault.
            foreach (KeyValuePair<string, CLtfsDevice> item in m_roToBeChangedMap)
            {
                CLtfsDeviceInfo roConfigInfo = m_roConfigMap[item.Key];
                item.Value.ApplyDriveLetterAssignment(roConfigInfo.DriveLetter, roConfigInfo.OptionalArgs);
            }

            // Report the result
            Request.DeviceList.Clear();
            // Every device in the map is reported, not only the changed ones.
            foreach (KeyValuePair<string, CLtfsDevice> item in MgmtState.DeviceMap)
            {
                Request.DeviceList.Add(new CLtfsDeviceInfo(item.Value));
            }
        }
    }
}
