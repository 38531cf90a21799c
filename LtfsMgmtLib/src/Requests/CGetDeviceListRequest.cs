/*
 * Request whose device list crosses the data contract through the protected DataMember list;
 * DeviceList returns that same list, empty on construction.
 */
using System.Collections.Generic;

using System.Runtime.Serialization;

using LtfsMgmtLib.Base;

namespace LtfsMgmtLib.Requests {
    [DataContract]
    public class CGetDeviceListRequest : CMgmtRequest {
        public IList<CLtfsDeviceInfo>    DeviceList {
            get {
                return m_roLtfsDeviceInfoList;
            }
        }

        [DataMember]
        protected List<CLtfsDeviceInfo>    m_roLtfsDeviceInfoList = new List<CLtfsDeviceInfo>();
    }
}
