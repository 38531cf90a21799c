/*
 * Data contract for a management request whose only added member, DeviceInfo, carries a
 * CLtfsDeviceInfo over WCF, with everything else coming from CMgmtRequest.
 */
using System.Runtime.Serialization;
using LtfsMgmtLib.Base;

namespace LtfsMgmtLib.Requests
{
    [DataContract]
    public class CGetDeviceInfoRequest : CMgmtRequest
    {
        # region accessor
        
        [DataMember]
        public CLtfsDeviceInfo DeviceInfo { get; set; }

        # endregion

        public CGetDeviceInfoRequest() { }
    }
}
