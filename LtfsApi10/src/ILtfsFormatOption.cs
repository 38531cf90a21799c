namespace LtfsApi10
{
    /// <summary>
    /// Format option on tape/drive given by Common API.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("3836D98C-7866-4042-A1B6-A436F3986D80")]
    public interface ILtfsFormatOption
    {
        /// <summary>
        /// Tape serial.
        /// Note: Tape Serial and Volume Name must be unique.
        /// </summary>
        string TapeSerialNumber { set; get; }

        /// <summary>
        /// Volume name of the tape.
        /// Note: Tape Serial and Volume Name must be unique.
        /// </summary>
        string TapeVolumeName { set; get; }
         
        /// <summary>
        /// size filter like "15360".
        /// </summary>
        string SizeFilter { set; get; }

        /// <summary>
        /// name filter which reserve the remaining file provide the one match to the filter.
        /// </summary>
        string NameFilter { set; get; }

        /// <summary>
        /// eject tape after formatting or not.
        /// </summary>
        bool EjectAfterFormat { set; get; }

        /// <summary>
        /// Specify if Policy File gets written to Medium when formatted.
        /// </summary>
        bool PreventPolicyUpdate { set; get; }

        /// <summary>
        /// Disable compression when writing data to Medium.
        /// </summary>
        bool DisableCompression { set; get; }
    }
}
