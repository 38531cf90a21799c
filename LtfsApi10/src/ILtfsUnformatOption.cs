namespace LtfsApi10
{
    /// <summary>
    /// Unformat option on tape/drive.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("28700B9E-441B-44D5-8C92-A71F35D0847E")]
    interface ILtfsUnformatOption
    {
        bool LongErase { set;get; }
        bool EjectAfterFormat { set; get; }
    }
}
