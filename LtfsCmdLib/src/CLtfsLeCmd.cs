namespace LtfsCmdLib
{
    /// <summary>
    /// Base of the commands for the drives of a tape library (LE edition).
    /// </summary>
    public abstract class CLtfsLeCmd : CLtfsCmd
    {
    }
}
