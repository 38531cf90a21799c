namespace LtfsMgmtLib.AncientCode.PanelCommon
{
    static class MessageBasis
    {
        /// <summary>
        /// LogReport ids of the settings code (PanelCommon uses 60103 and 60135 in the same places).
        /// </summary>
        public static class MessageId
        {
            public const int GUI_INFO_COMMON = 60103;
            public const int GUI_ERROR_REGISTRY = 60135;
        }
    }
}
