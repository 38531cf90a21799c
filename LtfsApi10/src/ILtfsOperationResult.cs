namespace LtfsApi10
{
    /// <summary>
    /// Returned by every asynchronized function
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("607BEC8D-D0D2-48D6-A02C-8FAE1FBFD50C")]
    public interface ILtfsOperationResult
    {
        /// <summary>
        /// Results returned by one operation.
        /// </summary>
        object[] Results { get; }
        /// <summary>
        /// Operation type, can be one of the OPERATION_TYPES in LtfsObject.
        /// </summary>
        string Operation { get; }
        /// <summary>
        /// current status
        /// </summary>
        string Status { get; }
        /// <summary>
        /// time of the last operation.
        /// </summary>
        string TimeStamp { get; }
    }
}
