/*
 * Unmounts the medium of the processor's SE device and then ejects it, posting a progress step
 * before and after each call; if the unmount throws, the eject is never attempted.
 */
using LtfsMgmtLib.Requests;

namespace LtfsMgmtLib.Server.Processors
{
    /// <summary>
    /// Unmounts the medium of an SE drive and ejects it.
    /// </summary>
    internal class CEjectProcessor : CSeMgmtProcessor
    {
        public static CMgmtProcessor Create()
        {
            return new CEjectProcessor();
        }

        protected override void MainProcess()
        {
            PostProgress(CMgmtRequest.EProgress.MEDIUM_UNMOUNTING);
            m_roLtfsSeDevice.UnmountMediumForEject();
            PostProgress(CMgmtRequest.EProgress.MEDIUM_UNMOUNTED);

            PostProgress(CMgmtRequest.EProgress.MEDIUM_EJECTING);
            m_roLtfsSeDevice.EjectMedium();
            PostProgress(CMgmtRequest.EProgress.MEDIUM_EJECTED);
        }
    }
}
