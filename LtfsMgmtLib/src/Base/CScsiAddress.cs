/*
 * Defines property-set types for SCSI devices. CScsiAddress declares four Int32 keys (host, bus,
 * target, lun) and formats them as a dotted string; CScsiDeviceInfo adds four String keys
 * describing a device. CScsiDeviceInfo also builds a device list from the registry key named by
 * REGKEY_DEVICEMAP_SCSI, keeping entries whose DeviceType contains "Tape", lets CMisc.AddUSBDevice
 * extend the list, and can key that list by dotted address. Each class adds its keys to its base's
 * through the chained GetClassKeySet overrides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

namespace LtfsMgmtLib.Base
{
    [DataContract]
    public class CScsiAddress : CPropertySet
    {
        /// <summary>
        /// Key strings come from the enum names via ToString; for example, EKN.host gives "host".
        /// </summary>
        private enum EKN { host, bus, target, lun }

        public CScsiAddress() { }
        public CScsiAddress(IDictionary roSrc) : base(roSrc) { }
        public CScsiAddress(CPropertySet roSrc) : base(roSrc) { }

        public CScsiAddress(int nHost, int nBus, int nTarget, int nLun)
        {
            // Writes the table directly, bypassing SetValue's type check; the boxed ints match the
            // declared Int32 type anyway.
            m_roValueSet[EKN.host.ToString()] = nHost;
            m_roValueSet[EKN.bus.ToString()] = nBus;
            m_roValueSet[EKN.target.ToString()] = nTarget;
            m_roValueSet[EKN.lun.ToString()] = nLun;
        }

        public CScsiAddress(string strDottedScsiNotation)
        {
            Regex pat = new Regex(@"^(?<host>[0-9]+)\.(?<bus>[0-9]+)\.(?<target>[0-9]+)\.(?<lun>[0-9]+)$");
            Match match = pat.Match(strDottedScsiNotation);
            if (false == match.Success)
            {
                string strMessage = String.Format(@"Failed to parse scsi address from {0}." , strDottedScsiNotation);
                throw new FormatException(strMessage);
            }
            GroupCollection groups = match.Groups;
            m_roValueSet[EKN.host.ToString()] = Convert.ToInt32(groups["host"].Value);
            m_roValueSet[EKN.bus.ToString()] = Convert.ToInt32(groups["bus"].Value);
            m_roValueSet[EKN.target.ToString()] = Convert.ToInt32(groups["target"].Value);
            m_roValueSet[EKN.lun.ToString()] = Convert.ToInt32(groups["lun"].Value);
        }

        /// <summary>
        /// Port reads and writes the host key. An unset value reads as GetIntValue's default of 0.
        /// </summary>
        public int Port
        {
            get { return GetIntValue(EKN.host.ToString()); }
            set { SetValue(EKN.host.ToString(), value); }
        }

        public int Bus
        {
            get { return GetIntValue(EKN.bus.ToString()); }
            set { SetValue(EKN.bus.ToString(), value); }
        }

        public int Target
        {
            get { return GetIntValue(EKN.target.ToString()); }
            set { SetValue(EKN.target.ToString(), value); }
        }

        public int Lun
        {
            get { return GetIntValue(EKN.lun.ToString()); }
            set { SetValue(EKN.lun.ToString(), value); }
        }

        public string DottedScsiNotation
        {
            get { return String.Format(@"{0}.{1}.{2}.{3}", Port, Bus, Target, Lun); }
        }
        /// <summary>
        /// A throwaway instance is built because the key set only comes from the virtual
        /// GetClassKeySet. The returned table is a copy.
        /// </summary>
        public static Dictionary<string, string> GetKeySetTable()
        {
            CScsiAddress obj = new CScsiAddress();
            return obj.KeySetTable;
        }

        /// <summary>
        /// Static and shared by all instances. CScsiDeviceInfo declares a field of the same name
        /// that hides this one, and each override reads its own class's field.
        /// </summary>
        static protected readonly Dictionary<string, string> sm_roClassUniqKeySet =
            new Dictionary<string, string>() {
                 { EKN.host.ToString(), typeof(System.Int32).AssemblyQualifiedName },
                 { EKN.bus.ToString(), typeof(System.Int32).AssemblyQualifiedName },
                 { EKN.target.ToString(), typeof(System.Int32).AssemblyQualifiedName },
                 { EKN.lun.ToString(), typeof(System.Int32).AssemblyQualifiedName }
        };

        protected override Dictionary<string, string> GetClassKeySet()
        {
            Dictionary<string, string> keyset = base.GetClassKeySet();
            return AddKeySet(keyset, sm_roClassUniqKeySet);
        }
    }

    [DataContract]
    public class CScsiDeviceInfo : CScsiAddress
    {
        /// <summary>
        /// These names must not repeat host, bus, target or lun, or AddKeySet would throw when the
        /// key sets merge.
        /// </summary>
        private enum EKN { DeviceName, DeviceType, Identifier, SerialNumber }

        static protected readonly Dictionary<string, string> sm_roClassUniqKeySet =
            new Dictionary<string, string>() {                
                 { EKN.DeviceName.ToString(), typeof(System.String).AssemblyQualifiedName },
                 { EKN.DeviceType.ToString(), typeof(System.String).AssemblyQualifiedName },
                 { EKN.Identifier.ToString(), typeof(System.String).AssemblyQualifiedName },
                 { EKN.SerialNumber.ToString(), typeof(System.String).AssemblyQualifiedName }
        };

        public CScsiDeviceInfo() { }

        protected CScsiDeviceInfo(IDictionary roSrc) : base(roSrc) { }

        public CScsiDeviceInfo(CPropertySet roSrc) : base(roSrc) { }

        public CScsiDeviceInfo(int nPort, int nBus, int nTarget, int nLun, 
            string strDeviceName, string strDeviceType, string strIdentifier, string strSerialNumber) :
            base(nPort, nBus, nTarget, nLun)
        {
            m_roValueSet[EKN.DeviceName.ToString()] = strDeviceName;
            m_roValueSet[EKN.DeviceType.ToString()] = strDeviceType;
            m_roValueSet[EKN.Identifier.ToString()] = strIdentifier;
            m_roValueSet[EKN.SerialNumber.ToString()] = strSerialNumber;
        }

        public string DeviceName
        {
            get { return GetStringValue(EKN.DeviceName.ToString(), ""); }
            // The setters write the table directly, bypassing SetValue, so an assigned null is
            // stored and then reads back as "".
            set { m_roValueSet[EKN.DeviceName.ToString()] = value; }
        }

        public string DeviceType
        {
            get { return GetStringValue(EKN.DeviceType.ToString(), ""); }
            set { m_roValueSet[EKN.DeviceType.ToString()] = value; }
        }

        public string Identifier
        {
            get { return GetStringValue(EKN.Identifier.ToString(), ""); }
            set { m_roValueSet[EKN.Identifier.ToString()] = value; }
        }

        public string SerialNumber
        {
            get { return GetStringValue(EKN.SerialNumber.ToString(), ""); }
            set { m_roValueSet[EKN.SerialNumber.ToString()] = value; }
        }

        public static Dictionary<string, string> GetKeySetTable()
        {
            // Typed as CScsiAddress but created as CScsiDeviceInfo, so the virtual chain yields
            // all eight keys.
            CScsiAddress obj = new CScsiDeviceInfo();
            return obj.KeySetTable;
        }

        protected override Dictionary<string, string> GetClassKeySet()
        {
            Dictionary<string, string> keyset = base.GetClassKeySet();
            return AddKeySet(keyset, sm_roClassUniqKeySet);
        }

        public static IList<CScsiDeviceInfo> CreateDeviceListFromRegistry()
        {
            List<CScsiDeviceInfo> oDevList = new List<CScsiDeviceInfo>();
            // If OpenRegistryKey returns null, no registry entries are read, but AddUSBDevice
            // still runs.
            using (Microsoft.Win32.RegistryKey hkey = CMisc.OpenRegistryKey(Properties.InternalResources.REGKEY_DEVICEMAP_SCSI, false))
            {
                if (false == ReferenceEquals(hkey, null))
                {
                    List<string> strKeyNames = new List<string>();
                    CMisc.GetAllSubKeyNames(hkey, strKeyNames);
                    foreach (string strKeyName in strKeyNames)
                    {
                        // The pattern must define the named groups port, bus, target and lun,
                        // which are parsed below as base-10 integers.
                        Regex pat = new Regex(Properties.InternalResources.REGEX_SCSI_LUN, RegexOptions.IgnoreCase);
                        Match match = pat.Match(strKeyName);
                        if (match.Success)
                        {
                            GroupCollection groups = match.Groups;
                            int nPort = Convert.ToInt32(groups["port"].Value, 10);
                            int nBus = Convert.ToInt32(groups["bus"].Value, 10);
                            int nTarget = Convert.ToInt32(groups["target"].Value, 10);
                            int nLun = Convert.ToInt32(groups["lun"].Value, 10);
                            // Registry.GetValue returns the "" default when the value is missing
                            // and null when the key does not exist; non-string data makes the cast
                            // throw InvalidCastException.
                            string strDeviceName = (string)Microsoft.Win32.Registry.GetValue(strKeyName, "DeviceName", "");
                            string strDeviceType = (string)Microsoft.Win32.Registry.GetValue(strKeyName, "DeviceType", "");
                            string strIdentifier = (string)Microsoft.Win32.Registry.GetValue(strKeyName, "Identifier", "");
                            string strSerialNumber = (string)Microsoft.Win32.Registry.GetValue(strKeyName, "SerialNumber", "");
                            
                            // Entries with any null field, or whose DeviceType lacks "Tape" in any
                            // letter case, are skipped; for example, "TapePeripheral" passes.
                            if (strDeviceName != null &&
                                strDeviceType != null &&
                                strIdentifier != null &&
                                strSerialNumber != null &&
                                Regex.Match(strDeviceType, "Tape", RegexOptions.IgnoreCase).Success)
                            {
                                CScsiDeviceInfo oDevInfo = new CScsiDeviceInfo(
                                    nPort, nBus, nTarget, nLun,
                                    strDeviceName, strDeviceType, strIdentifier, strSerialNumber
                                );
                                oDevList.Add(oDevInfo);
                            }
                        }
                    }
                }
            }

            // The list is passed by ref after the registry scan so CMisc can add to it.
            CMisc.AddUSBDevice(ref oDevList);

            return oDevList;
        }

        public static IDictionary<string, CScsiDeviceInfo> CreateScsiMapFromDeviceList(IList<CScsiDeviceInfo> roDeviceList)
        {
            Dictionary<string, CScsiDeviceInfo> oScsiMap = new Dictionary<string, CScsiDeviceInfo>();
            foreach (CScsiDeviceInfo oDev in roDeviceList)
            {
                string strKey = oDev.DottedScsiNotation;
                // Uses indexer assignment, so two devices with the same dotted address keep the
                // later one instead of throwing.
                oScsiMap[strKey] = oDev;
            }
            return oScsiMap;
        }

        public static IDictionary<string, CScsiDeviceInfo> CreateDeviceMapFromRegistry()
        {
            return CreateScsiMapFromDeviceList(CreateDeviceListFromRegistry());
        }
        
        public virtual bool IsSameDevice(CScsiDeviceInfo roOther)
        {
            // Compares only the four descriptive String keys, not the address, so the same drive
            // seen at another address still counts as the same device.
            IEnumerable<string> roKeyNames = sm_roClassUniqKeySet.Keys;
            return ValuesEqual(this, roOther, roKeyNames);
        }
    }
}
