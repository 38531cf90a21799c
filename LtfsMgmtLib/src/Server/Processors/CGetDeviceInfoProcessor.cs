/*
 * Fills a device-info request with a new info object built from the processor's device, without
 * taking any real lock.
 */
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Requester;
using LtfsMgmtLib.Requests;

namespace LtfsMgmtLib.Server.Processors
{
    /// <summary>
    /// Get Device Info procedure set
    /// </summary>
	internal class CGetDeviceInfoProcessor : CSeMgmtProcessor
	{
		public CGetDeviceInfoRequest Request{get{return (CGetDeviceInfoRequest)base.Request;}}

		public static CMgmtProcessor Create()
		{
			return new CGetDeviceInfoProcessor();
		}

		/// <summary>
		/// Always succeeds, naming the request's own requester as owner, so ReleaseLock has nothing
		/// to undo.
		/// </summary>
		protected override bool TryLock(out CRequesterID roOwner)
		{
			bool bSuccess = true;
			roOwner = m_roProcessorState.Request.RequesterID;
			return bSuccess;
		}
		protected override void ReleaseLock(){}

		protected override void MainProcess()
		{
			Request.DeviceInfo = new CLtfsDeviceInfo(m_roLtfsDevice);
		}
	}
}
