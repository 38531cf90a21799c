using LtfsMgmtLib.Base;

namespace LtfsMgmtLib.AncientCode.LtfsManager
{
    /// <summary>
    /// Event ids of the LtfsManager code; the name gives the level ACLogThread logs them at.
    /// </summary>
    enum LtfsMgrLogMessageId
    {
        INFO_60005 = 60005,
        DEBUG_60020 = 60020,
        WARN_60021 = 60021,
    }

    enum ErrorCode
    {
        MESSAGE_OCCURRED = 60020,
        MESSAGE_ERROR = 60021,
        MESSAGE_EXCEPTION = 60021,
    }

    static class AcLogEvents
    {
        public const int LTFS_DEBUG = (int)LtfsMgrLogMessageId.DEBUG_60020;
        public const int LTFS_EXCEPTION = (int)LtfsMgrLogMessageId.WARN_60021;
        public const int LTFS_INFO_CONFIGURE_EXIT_UNMOUNT = (int)LtfsMgrLogMessageId.INFO_60005;
    }

    /// <summary>
    /// Log levels as the registry's Log key holds them; NONE stands for a missing value.
    /// </summary>
    enum LOG_LEVEL
    {
        NONE = -1,
        ERROR = 0,
    }

    enum LOG_CHECK_LEVEL
    {
        NONE = 0,
    }

    /// <summary>
    /// Log entry point of the LtfsManager code: writes each event through the management
    /// service's logger.
    /// </summary>
    static class ACLogThread
    {
        public enum EVENT_L3
        {
            REGISTRY_NUM_OF_DEVICE = 60005,
        }

        private static ILogger sm_roLogger = new CMgmtServerLogger();

        public static void ServiceWriteEntry(int nEventId, params object[] aroArgs)
        {
            EMessageLevel eLevel = (nEventId == (int)LtfsMgrLogMessageId.DEBUG_60020) ? EMessageLevel.DEBUG
                                 : (nEventId == (int)LtfsMgrLogMessageId.WARN_60021) ? EMessageLevel.WARNING
                                 : EMessageLevel.INFORMATION;
            sm_roLogger.LogMessage(nEventId, eLevel, string.Join(" ", aroArgs));
        }
    }
}
