/*
 * Serializable LE request whose device list starts empty on construction. DeviceList exposes that
 * same list for filling, and the data contract serializes it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using LtfsMgmtLib.Base;

namespace LtfsMgmtLib.Requests.LE
{
	[DataContract]
	public class CLeGetDeviceListRequest : CLeMgmtRequest
	{
		public IList<CLtfsDeviceInfo> DeviceList
		{
			get
			{
				return m_roLtfsDeviceInfoList;
			}
		}

		[DataMember]
		protected List<CLtfsDeviceInfo> m_roLtfsDeviceInfoList = new List<CLtfsDeviceInfo>();
	}
}
