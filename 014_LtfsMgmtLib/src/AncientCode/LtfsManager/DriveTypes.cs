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
}
