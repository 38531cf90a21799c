/*
 * Serializable LE request that carries device infos. The constructor copies the given sequence
 * into a new list, which DeviceList exposes and the data contract serializes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using LtfsMgmtLib.Base;

namespace LtfsMgmtLib.Requests.LE
{
	[DataContract]
	public class CLeConfigureRequest : CLeMgmtRequest
	{
		public CLeConfigureRequest(IEnumerable<CLtfsDeviceInfo> roSrc)
		{
			m_roLtfsDeviceInfoList = new List<CLtfsDeviceInfo>(roSrc);
		}

		public List<CLtfsDeviceInfo> DeviceList
		{
			get
			{
				return m_roLtfsDeviceInfoList;
			}
		}

		[DataMember]
		protected List<CLtfsDeviceInfo> m_roLtfsDeviceInfoList;
	}
}
