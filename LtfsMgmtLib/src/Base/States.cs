using System.Runtime.Serialization;

namespace LtfsMgmtLib.Base
{
    /// <summary>
    /// The result of a media consistency check.
    /// </summary>
    [DataContractAttribute]
    public enum ECheckStatus
    {
        [EnumMember]
        Consistent = 0,
        [EnumMember]
        Repaired = 1,
        [EnumMember]
        Fail = 2
    }

    /// <summary>
    /// The state of a drive.
    /// </summary>
    [DataContractAttribute]
    public enum EDriveState
    {
        [EnumMember]
        UNKNOWN = -1,
        [EnumMember]
        RESET = 0,
        [EnumMember]
        NO_MEDIA = 1,
        [EnumMember]
        NO_LTFS_MEDIA = 2,
        [EnumMember]
        LTFS_MEDIA = 3,
        [EnumMember]
        LTFS_WRITE_PROTECTED = 4,
        [EnumMember]
        LTFS_READ_ONLY = 5,
        [EnumMember]
        LTFS_UNFORMATTED = 6,
        [EnumMember]
        LTFS_INCONSISTENT = 7,
        [EnumMember]
        MEDIA_LOADING = 8,
        [EnumMember]
        MEDIA_EJECTING = 9
    }

    /// <summary>
    /// The state of the media in a drive.
    /// </summary>
    [DataContractAttribute]
    public enum EMediaState
    {
        [EnumMember]
        UNKNOWN = 0,
        [EnumMember]
        NO_MEDIA = 1,
        [EnumMember]
        NEED_INIT = 2,
        [EnumMember]
        LOAD = 3,
        [EnumMember]
        NEED_LOAD = 4
    }
}
