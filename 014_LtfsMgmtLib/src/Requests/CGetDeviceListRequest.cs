using System.Collections.Generic;
using System.Collections;

using System.Runtime.Serialization;

using LtfsMgmtLib.Base;
using LtfsMgmtLib.Exceptions;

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
