/*
 * Plain data shapes for drive bookkeeping, each locating a drive by its host, bus, target and lun
 * SCSI address, while DriveTable adds drive identity, volume details and integer state codes.
 */
namespace LtfsMgmtLib.AncientCode.LtfsManager
{
    struct DRIVE_TABLE_REGISTRY
    {
        public int host;
        public int bus;
        public int target;
        public int lun;
        public string drive_letter;
    }

    /// <summary>
    /// Values count up from NO_MEDIA = 0, so NEED_INIT is 1, LOAD 2 and UNKNOWN 3; EMediaState
    /// numbers differently (UNKNOWN 0, LOAD 3), so values cannot be cast between them.
    /// </summary>
    public enum MEDIA_PRESENCE
    {
        NO_MEDIA = 0,
        NEED_INIT,
        LOAD,
        UNKNOWN
    }

    public struct SCSI
    {
        public int host;
        public int bus;
        public int target;
        public int lun;
    }

    /// <summary>
    /// One drive as the LtfsManager code writes it to the device table.
    /// </summary>
    class DriveTable
    {
        public int host;
        public int bus;
        public int target;
        public int lun;
        /// <summary>
        /// String fields start empty rather than null.
        /// </summary>
        public string drive_letter = "";
        public string deviceName = "";
        public string modelName = "";
        public string vendorName = "";
        public string firmwareVersion = "";
        public string driveSerial = "";
        public int drive_state;
        public string UUID = "";
        public string volume_name = "";
        public string volume_serial = "";
        public int inconsistency_reason;
    }
}
