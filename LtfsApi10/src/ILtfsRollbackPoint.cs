namespace LtfsApi10
{
    /// <summary>
    /// Rollback point for LtfsDrive. It is part of LtfsDrive.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("7348B2C3-6680-4FB2-A06B-F3D50DC98353")]
    public interface ILtfsRollbackPoint
    {
        /// <summary>
        /// generation on tape starting from 1 as the oldest one.
        /// </summary>
        int Generation { get; }
        /// <summary>
        /// Date in style of "YYYY-MM-DD HH:MM:SS"
        /// </summary>
        string DateTime { get; }
    }
}
