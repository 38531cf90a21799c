/*
 * Keeps the state of one LTFS tape drive as named entries in the inherited value set. On top of
 * the SCSI address data of the base class it adds the drive letter, drive and media state,
 * firmware, serial, vendor and model, volume identity, table index and optional arguments. The
 * drive and media states are enum properties stored as integer codes and mapped back on read.
 * Static helpers read a numbered device table from the registry into a list and then key that list
 * by dotted SCSI address. SaveToRegistry writes selected entries back to one numbered table entry,
 * using enum member names as both the value-set keys and the registry value names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization; //namespace to DataContract
using Microsoft.Win32;
using LtfsMgmtLib.Exceptions;
using System.Text.RegularExpressions;

namespace LtfsMgmtLib.Base
{
    /// <summary>
    /// String arrays are declared known types so the OptionalArgs entry, which the value set holds
    /// untyped, can still be serialized as a data contract.
    /// </summary>
    [DataContract]
    [KnownType(typeof(string[]))]
    public class CLtfsDeviceInfo : CScsiDeviceInfo
    {
        #region -- Constructors --
        public CLtfsDeviceInfo()
        { }
        protected CLtfsDeviceInfo(IDictionary roSrc) : base(roSrc) { }
        public CLtfsDeviceInfo(CPropertySet roSrc) : base(roSrc) { }

        /// <summary>
        /// The base SerialNumber is copied into DriveSerial, so an instance built from plain SCSI
        /// data already carries the serial that IsSameDevice compares.
        /// </summary>
        protected CLtfsDeviceInfo(CScsiDeviceInfo roSrc) : base(roSrc)
        {
            DriveSerial = roSrc.SerialNumber;
        }
        #endregion -- Constructors --


        /// <summary>
        /// A missing entry reads as "", so a drive that never had a letter set counts as
        /// unassigned.
        /// </summary>
        public bool       IsDriveLetterAssigned { get { return (0 < DriveLetter.Length); } }
        /// <summary>
        /// The letter is upper-cased both on write and on read, and null or empty is stored as "".
        /// For example, setting "e" stores and returns "E".
        /// </summary>
        public string     DriveLetter { get { return GetStringValue( EKN.drive_letter.ToString(), "" ).ToUpper(); } set { m_roValueSet[EKN.drive_letter.ToString()] = (String.IsNullOrEmpty(value)) ? "" : value.ToUpper(); } }

        /// <summary>
        /// Stored as integer codes 0 to 9. Setting any unlisted enum member, such as UNKNOWN,
        /// stores -1, which reads back as UNKNOWN. A missing entry reads as 0 and so reports RESET,
        /// not UNKNOWN.
        /// </summary>
        public EDriveState DriveState
        {
            set
            {
                int nValue = -1;
                switch( value )
                {
                case EDriveState.RESET:                 nValue = 0; break;
                case EDriveState.NO_MEDIA:              nValue = 1; break;
                case EDriveState.NO_LTFS_MEDIA:         nValue = 2; break;
                case EDriveState.LTFS_MEDIA:            nValue = 3; break;
                case EDriveState.LTFS_WRITE_PROTECTED:  nValue = 4; break;
                case EDriveState.LTFS_READ_ONLY:        nValue = 5; break;
                case EDriveState.LTFS_UNFORMATTED:      nValue = 6; break;
                case EDriveState.LTFS_INCONSISTENT:     nValue = 7; break;
                case EDriveState.MEDIA_LOADING:         nValue = 8; break;
                case EDriveState.MEDIA_EJECTING:        nValue = 9; break;
                default: nValue = -1; break;
                }
                m_roValueSet[EKN.drive_state.ToString()] = nValue;
            }
            get
            {
                string strKeyName = EKN.drive_state.ToString();
                int nValue = GetIntValue( strKeyName, 0 );
                switch( nValue )
                {
                case 0:     return EDriveState.RESET;
                case 1:     return EDriveState.NO_MEDIA;
                case 2:     return EDriveState.NO_LTFS_MEDIA;
                case 3:     return EDriveState.LTFS_MEDIA;
                case 4:     return EDriveState.LTFS_WRITE_PROTECTED;
                case 5:     return EDriveState.LTFS_READ_ONLY;
                case 6:     return EDriveState.LTFS_UNFORMATTED;
                case 7:     return EDriveState.LTFS_INCONSISTENT;
                case 8:     return EDriveState.MEDIA_LOADING;
                case 9:     return EDriveState.MEDIA_EJECTING;
                default:    return EDriveState.UNKNOWN;
                }
            }
        } // property DriveState

        public int        DriveSubState { set { m_roValueSet[EKN.drive_sub_state.ToString()] = value; } get { return GetIntValue(EKN.drive_sub_state.ToString(), 0); } }
        public string     DriveFirmware { get { return GetStringValue(EKN.DriveFirmware.ToString(), ""); } set { m_roValueSet[EKN.DriveFirmware.ToString()] = value; } }
        public string     DriveSerial { get { return GetStringValue(EKN.DriveSerial.ToString(), ""); } set { m_roValueSet[EKN.DriveSerial.ToString()] = value; } }
        /// <summary>
        /// Setting ModelName or VendorName rebuilds ID as "vendor model" from both current values.
        /// For vendor "V" and model "M" the ID is "V M"; if only the model has been set yet, the ID
        /// is " M" with a leading space.
        /// </summary>
        public string     ModelName { get { return GetStringValue(EKN.ModelName.ToString(), ""); } protected set { m_roValueSet[EKN.ModelName.ToString()] = value; ID = string.Format( "{0} {1}", VendorName, ModelName ); } }
        public string     VendorName { get { return GetStringValue(EKN.VendorName.ToString(), ""); } protected set { m_roValueSet[EKN.VendorName.ToString()] = value; ID = string.Format( "{0} {1}", VendorName, ModelName ); } }
        /// <summary>
        /// Unlike its neighbours, this getter reads the raw entry with no fallback default and
        /// casts it to string.
        /// </summary>
        public string     ID { get { return (string)m_roValueSet[EKN.ID.ToString()];} set { m_roValueSet[EKN.ID.ToString()] = value; } }
        public int        InconsistencyReason { get { return GetIntValue(EKN.inconsistency_reason.ToString(), 0); } set { m_roValueSet[EKN.inconsistency_reason.ToString()] = value; } }
        public string     VolumeUUID { get { return GetStringValue(EKN.UUID.ToString(), ""); } set { m_roValueSet[EKN.UUID.ToString()] = value; } }
        public string     VolumeName { get { return GetStringValue(EKN.volume_name.ToString(), ""); } set { m_roValueSet[EKN.volume_name.ToString()] = value; } }
        public string     VolumeSerial { get { return GetStringValue(EKN.volume_serial.ToString(), ""); } set { m_roValueSet[EKN.volume_serial.ToString()] = value; } }

        public string FriendlyDeviceName
        {
            get
            {
                // The resource format receives Port, Bus, Target, Lun and DriveSerial as arguments
                // 0 to 4, in that order.
                return (string.Format(LtfsMgmtRes.Properties.StringResources.FriendlyDeviceName, Port, Bus, Target, Lun, DriveSerial));
            }
        }

        /// <summary>
        /// Stored as codes 0 to 3. Both an unlisted enum member on write and an unknown code on
        /// read end up as UNKNOWN, and so does a missing entry, which reads as 0.
        /// </summary>
        public EMediaState MediaState
        {
            set
            {
                int nValue = 0;
                switch( value )
                {
                case EMediaState.UNKNOWN:   nValue = 0; break;
                case EMediaState.NO_MEDIA:  nValue = 1; break;
                case EMediaState.NEED_INIT: nValue = 2; break;
                case EMediaState.LOAD:      nValue = 3; break;
                default: nValue = 0; break;
                }
                m_roValueSet[EKN.media_state.ToString()] = nValue;
            }
            get
            {
                string strKeyName = EKN.media_state.ToString();
                int nValue = GetIntValue( strKeyName, 0 );
                switch( nValue )
                {
                case 0:     return EMediaState.UNKNOWN;
                case 1:     return EMediaState.NO_MEDIA;
                case 2:     return EMediaState.NEED_INIT;
                case 3:     return EMediaState.LOAD;
                default:    return EMediaState.UNKNOWN;
                }
            }
        } // property MediaState

        /// <summary>
        /// Holds the registry table index plus one. Both the registry reader and SaveToRegistry set
        /// it to i + 1, so entry 0 is stored as 1 and the default of 0 marks an instance not tied
        /// to a table entry.
        /// </summary>
        public int  DeviceIndexPlusOne { get { return GetIntValue(EKN.DeviceIndexPlusOne.ToString(), 0); } protected set { m_roValueSet[EKN.DeviceIndexPlusOne.ToString()] = value; } }
        public int  AssignCount { get { return GetIntValue(EKN.AssignCount.ToString(), 0); } protected set { m_roValueSet[EKN.AssignCount.ToString()] = value; } }
        public string[] OptionalArgs { get { return GetValue(EKN.OptionalArgs.ToString(), null) as string[]; } set { m_roValueSet[EKN.OptionalArgs.ToString()] = value; } }
        
        /// <summary>
        /// True when the model name begins with "03592". An unset model reads as "" and gives
        /// false.
        /// </summary>
        public bool Is3592Drive { get { return Regex.IsMatch(ModelName, "^03592"); } }

        /// <summary>
        /// Builds an empty instance only to read the key table its class defines.
        /// </summary>
        public static Dictionary<string, string> GetKeySetTable()
        {
            var roInfo = new CLtfsDeviceInfo();
            return roInfo.KeySetTable;
        }

        /// <summary>
        /// Adds this class's own key/type pairs to the set returned by the base class.
        /// </summary>
        protected override Dictionary<String, string> GetClassKeySet()
        {
            Dictionary<String, String> roClassKeySet = base.GetClassKeySet();

            return (CPropertySet.AddKeySet(roClassKeySet, sm_roClassUniqKeySet));
        }

        /// <summary>
        /// Reads the device count from the NumOfDevices value (0 when absent) and builds one
        /// instance from each numbered entry key, tagging each with index i + 1. Any exception ends
        /// the loop, and the devices read so far are returned. For example, a count of 3 where
        /// entry 1 fails yields a list holding only entry 0.
        /// </summary>
        public static IList<CLtfsDeviceInfo> CreateDeviceListFromRegistry()
        {
            List<CLtfsDeviceInfo> roDeviceList = new List<CLtfsDeviceInfo>();
            int nDeviceCount = 0;
            RegistryKey oRegKey = null;
            try
            {
                string str = Properties.InternalResources.REGKEY_LTFSMGR_DEVICETABLE;
                object data = Registry.GetValue( str, Properties.InternalResources.REGVAL_NumOfDevices, 0 );
                nDeviceCount = Convert.ToInt32( data );
                for( int i=0; i<nDeviceCount; i++ )
                {
                    str = string.Format( Properties.InternalResources.REGKEY_LTFSMGR_DEVICE_ENTRY, i );
                    oRegKey = CMisc.OpenRegistryKey( str, false, 0 );
                    IDictionary roValues = CMisc.GetKeyValues( oRegKey );
                    CLtfsDeviceInfo roNewDeviceInfo = new CLtfsDeviceInfo( roValues );
                    roNewDeviceInfo.DeviceIndexPlusOne = i + 1;
                    roDeviceList.Add( roNewDeviceInfo );

                    // The key is closed and nulled on every pass, so the finally block closes only
                    // a key left open when an iteration threw.
                    oRegKey.Close();
                    oRegKey.Dispose();
                    oRegKey=null;
                }
            }
            catch( Exception exc )
            {
                // The exception is swallowed here; the caller gets the partial list and no error.
                string str = exc.Message;
            }
            finally
            {
                if( !Object.ReferenceEquals( oRegKey, null ) )
                {
                    oRegKey.Close();
                    oRegKey.Dispose();
                }
            }

            return roDeviceList;
        }

        /// <summary>
        /// The map is keyed by dotted SCSI address. If two devices share an address, the later one
        /// in the list replaces the earlier. An empty list gives an empty map.
        /// </summary>
        public static IDictionary<String, CLtfsDeviceInfo> CreateScsiMapFromDeviceList( IList<CLtfsDeviceInfo> roDeviceList )
        {
            Dictionary<String, CLtfsDeviceInfo> roMap = new Dictionary<String, CLtfsDeviceInfo>();
            foreach( CLtfsDeviceInfo roInfo in roDeviceList )
            {
                string strDottedScsiNotation = roInfo.DottedScsiNotation;
                roMap[strDottedScsiNotation] = roInfo;
            }
            return( roMap );
        }

        public static IDictionary<String, CLtfsDeviceInfo>  CreateDeviceMapFromRegistry()
        {
            IList<CLtfsDeviceInfo> roDeviceList = CreateDeviceListFromRegistry();
            return( CreateScsiMapFromDeviceList( roDeviceList ) );
        }

        /// <summary>
        /// A negative index throws a CMgmtException carrying this drive's address, name and letter.
        /// Names from ERegValSet1 are always written; ERegValSet2 names are written only when the
        /// flag is set. Entries that are null or missing are skipped, so whatever registry values
        /// already exist for them are left unchanged.
        /// </summary>
        public void SaveToRegistry( int nIndex, bool flgSaveRegValSet2 = true )
        {
            if( nIndex < 0 )
            {
                CMgmtException roExc = new CMgmtException( string.Format( LtfsMgmtRes.Properties.MessageResources.LTFS60202E, "SaveToRegistry" ) );
                SetExceptionData( roExc );
                throw( roExc );
            }

            string str = String.Format( Properties.InternalResources.REGKEY_LTFSMGR_DEVICE_ENTRY, nIndex );
            // This only updates the in-memory index, because DeviceIndexPlusOne is not listed in
            // either value-name enum and is never written to the registry.
            DeviceIndexPlusOne = nIndex + 1;

            // Enum member names are used both as value-set keys and as registry value names, so
            // each name must match a stored key exactly or its value is silently skipped.
            List<string> roValueNameList = new List<string>( Enum.GetNames( typeof( ERegValSet1 ) ) );
            if( flgSaveRegValSet2 )
                roValueNameList.AddRange( Enum.GetNames( typeof( ERegValSet2 ) ) );
            // One key, closed at the end: Mono's registry writes the values out on closing and reads
            // the entry afresh when it is next opened, so values the LTFS program writes are seen.
            RegistryKey roRoot;
            string strSubKey;
            // Splits the full path into a root hive and a subkey path; CreateSubKey then opens the
            // entry, or creates it if it does not exist.
            CMisc.ParseRegistryKeyName( str, out roRoot, out strSubKey );
            using( RegistryKey roKey = roRoot.CreateSubKey( strSubKey ) )
            {
                foreach( string strValueName in roValueNameList )
                {
                    object data = GetValue( strValueName, null );
                    if( !object.ReferenceEquals( data, null ) )
                        roKey.SetValue( strValueName, data );
                }
            }
        }

        /// <summary>
        /// Adds the SCSI address, friendly name and drive letter to the exception's Data and
        /// returns the same exception, so a caller can build and throw it in one expression.
        /// Data.Add throws if a key is already present, so calling this twice on one exception
        /// fails.
        /// </summary>
        public virtual CMgmtException   SetExceptionData( CMgmtException roExc )
        {
            roExc.Data.Add( CMgmtException.EDataKey.ScsiAddress.ToString(), DottedScsiNotation );
            roExc.Data.Add( CMgmtException.EDataKey.DeviceName.ToString(), FriendlyDeviceName );
            roExc.Data.Add( CMgmtException.EDataKey.DriveLetter.ToString(), DriveLetter );
            return roExc;
        }

        #region --- Overrides ---
        /// <summary>
        /// Two devices count as the same only if the base comparison agrees and both firmware and
        /// serial are equal. A firmware change alone therefore makes a listed drive count as a
        /// different device.
        /// </summary>
        public override bool IsSameDevice(CScsiDeviceInfo roOther)
        {
            bool flgSame = false;
            if (base.IsSameDevice(roOther))
            {
                string[] astrCriteria = new String[] 
                {            //These properties are used to identify if a new device in the list are actually different when compared to the old list.
                    EKN.DriveFirmware.ToString(),
                    EKN.DriveSerial.ToString()
                };
                flgSame = CPropertySet.ValuesEqual(this, roOther, astrCriteria);
            }
            
            return flgSame;
        }
        #endregion  // --- Overrides ---

        #region --- Declarations ---
        /// <summary>
        /// Maps each key name this class adds to the assembly-qualified name of the type its value
        /// holds; GetClassKeySet merges it into the base set.
        /// </summary>
        protected static readonly Dictionary<string, string> sm_roClassUniqKeySet = new Dictionary<string,string>() 
                                    { 
                                        { EKN.drive_letter.ToString(),typeof(String).AssemblyQualifiedName },
                                        { EKN.drive_state.ToString(),typeof(Int32).AssemblyQualifiedName },
                                        { EKN.drive_sub_state.ToString(),typeof(Int32).AssemblyQualifiedName },
                                        { EKN.DriveFirmware.ToString(),typeof(String).AssemblyQualifiedName },
                                        { EKN.DriveSerial.ToString(),typeof(String).AssemblyQualifiedName },
                                        { EKN.ModelName.ToString(),typeof(String).AssemblyQualifiedName },
                                        { EKN.VendorName.ToString(),typeof(String).AssemblyQualifiedName },
                                        { EKN.ID.ToString(),typeof(String).AssemblyQualifiedName },
                                        { EKN.inconsistency_reason.ToString(),typeof(Int32).AssemblyQualifiedName },
                                        { EKN.UUID.ToString(),typeof(String).AssemblyQualifiedName },
                                        { EKN.volume_name.ToString(),typeof(String).AssemblyQualifiedName },
                                        { EKN.volume_serial.ToString(),typeof(String).AssemblyQualifiedName },
                                        { EKN.media_state.ToString(),typeof(Int32).AssemblyQualifiedName },
                                        { EKN.DeviceIndexPlusOne.ToString(),typeof(Int32).AssemblyQualifiedName },
                                        { EKN.AssignCount.ToString(),typeof(Int32).AssemblyQualifiedName },
                                        { EKN.OptionalArgs.ToString(),typeof(String[]).AssemblyQualifiedName }
                                    };

        /// <summary>
        /// Each member's ToString result is the key string. Keys that also appear in ERegValSet1 or
        /// ERegValSet2 must keep identical names for SaveToRegistry to find their values.
        /// </summary>
        private enum EKN    //keyname
        {
            drive_letter,
            drive_state,
            drive_sub_state,
            DriveFirmware,
            DriveSerial,
            ModelName,
            VendorName,
            ID,
            inconsistency_reason,
            UUID,
            volume_name,
            volume_serial,
            media_state,
            DeviceIndexPlusOne,
            AssignCount,
            OptionalArgs
        }

        /// <summary>
        /// Written on every save. Names not declared in EKN, such as bus, host, lun and target, are
        /// read from entries held by the base value set, and are skipped when absent.
        /// </summary>
        public enum ERegValSet1
        {
            bus,
            drive_letter,
            DriveFirmware,
            DriveSerial,
            ModelName,
            VendorName,
            host,
            ID,
            lun,
            target
        }

        /// <summary>
        /// Written only when SaveToRegistry is called with its flag set.
        /// </summary>
        public enum ERegValSet2
        {
            drive_state,
            drive_sub_state,
            inconsistency_reason,
            UUID,
            volume_name,
            volume_serial,
        }
        #endregion --- Declarations ---

    }
}
