namespace LtfsMgmtLib.Server.Processors
{
    /// <summary>
    /// A delegate to create a processor for the specified request type
    /// </summary>
    /// <returns></returns>
    internal delegate CMgmtProcessor DCreateProcessor();
}
