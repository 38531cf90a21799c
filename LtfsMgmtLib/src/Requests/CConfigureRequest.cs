/*
 * Configure request carrying a serialized list of device info entries; each constructor gives the
 * request a new list of its own.
 */
using LtfsMgmtLib.Base;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace LtfsMgmtLib.Requests
{
    [DataContract]
    public class CConfigureRequest : CMgmtRequest
    {
        // ---- public member ---- //
        public CConfigureRequest()
        {
            m_roLtfsDeviceInfoList = new List<CLtfsDeviceInfo>();
        }

        public CConfigureRequest(IEnumerable<CLtfsDeviceInfo> roSrc)
        {
            // Copies the source into a new list, so later changes to the source don't reach the
            // request.
            m_roLtfsDeviceInfoList = new List<CLtfsDeviceInfo>(roSrc);
        }

        public List<CLtfsDeviceInfo> DeviceList
        {
            // Stores the caller's list itself, not a copy.
            set { m_roLtfsDeviceInfoList = value; }
            get { return m_roLtfsDeviceInfoList; }
        }

        // ---- protected member ---- ///
        [DataMember]
        protected List<CLtfsDeviceInfo> m_roLtfsDeviceInfoList;
    }
}
