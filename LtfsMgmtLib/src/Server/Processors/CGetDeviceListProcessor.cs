/*
 * Returns the device map as the request's device list without locking any drive; any refresh the
 * request asks for is done by ProcessRequest before TryLock is called.
 */
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Requester;
using LtfsMgmtLib.Requests;

namespace LtfsMgmtLib.Server.Processors
{
    /// <summary>
    /// Reports the SE drives of the device map, refreshed first as the request asks.
    /// </summary>
    internal class CGetDeviceListProcessor : CMgmtProcessor
    {
        public static CMgmtProcessor Create()
        {
            return new CGetDeviceListProcessor();
        }

        public new CGetDeviceListRequest Request
        {
            get { return (CGetDeviceListRequest)base.Request; }
        }

        /// <summary>
        /// Always succeeds and names the requester as owner, so the busy fault can't occur.
        /// </summary>
        protected override bool TryLock(out CRequesterID roOwner)
        {
            roOwner = m_roProcessorState.Request.RequesterID;
            return true;
        }

        protected override void ReleaseLock()
        {
        }

        /// <summary>
        /// Left empty so that the base drive-letter lookup, which throws when the letter maps to no
        /// device, is skipped.
        /// </summary>
        protected override void PreProcess()
        {
        }

        protected override void MainProcess()
        {
            Request.DeviceList.Clear();
            foreach (var item in MgmtState.DeviceMap)
            {
                Request.DeviceList.Add(new CLtfsDeviceInfo(item.Value));
            }
        }
    }
}
