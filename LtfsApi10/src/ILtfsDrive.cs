namespace LtfsApi10
{
    /// <summary>
    /// ILTFSDrive tracks single LTFS device/drive
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("F28A459E-A131-4068-B4DE-F64917B9AD57")]
    public interface ILtfsDrive
    {
        /// <summary>
        /// Property to get drive address.
        /// </summary>
        /// <value>Drive Address can be like SCSI:1:2:3:45</value>
        string DriveAddress { get; }
        /// <summary>
        /// Property to get drive ID.
        /// </summary>
        /// <value>Drive ID can be symbolic link given by the tape device like _tape37.</value>
        string DriveId { get; }
        /// <summary>
        /// Property to get drive Firmware
        /// </summary>
        /// <value>Firmware rev given by device</value>
        string DriveFirmware { get; }
        /// <summary>
        /// Property to get drive letter
        /// </summary>
        /// <value>a single letter like E.</value>
        string DriveLetter { get; }
        /// <summary>
        /// Property to get serial number of the assigned drive.
        /// </summary>
        /// <value>string serial number that was given by tape drive</value>
        string DriveSerial { get; }
        /// <summary>
        /// Property to indicate the ltfsSTATE of the drive.
        /// </summary>
        /// <value>One of the LTFS_STATES string.</value>
        string DriveState { get; }
        /// <summary>
        /// Property to get volume name of the tape.
        /// </summary>
        /// <value>volume name given by user when format.</value>
        string VolumeName { get; }
        /// <summary>
        /// Property to get serial number of the tape.
        /// </summary>
        /// <value>serial number given by user when format</value>
        string VolumeSerial { get; }
        /// <summary>
        /// Property to get UUID of the current volume.
        /// </summary>
        /// <value>UUID of the volume.</value>
        string VolumeUuid { get; }
    }
}
