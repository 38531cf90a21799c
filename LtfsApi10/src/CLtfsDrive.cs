using LtfsMgmtLib.Base;

namespace LtfsApi10
{
	/// <summary>
	/// A drive as the API reports it, taken from the service's device information.
	/// </summary>
	public class CLtfsDrive : ILtfsDrive
	{
		private CLtfsDeviceInfo m_roDevInf;

		public CLtfsDrive(CLtfsObject roLtfsObject, CLtfsDeviceInfo roDevInf) {
			m_roDevInf = roDevInf;
		}

		/// <summary>Dotted address host.bus.target.lun, by which the API looks devices up.</summary>
		public string DriveAddress { get { return m_roDevInf.DottedScsiNotation; } }
		public string DriveId { get { return m_roDevInf.ID; } }
		public string DriveFirmware { get { return m_roDevInf.DriveFirmware; } }
		public string DriveLetter { get { return m_roDevInf.DriveLetter; } }
		public string DriveSerial { get { return m_roDevInf.DriveSerial; } }
		public string DriveState { get { return m_roDevInf.DriveState.ToString(); } }
		public string VolumeName { get { return m_roDevInf.VolumeName; } }
		public string VolumeSerial { get { return m_roDevInf.VolumeSerial; } }
		public string VolumeUuid { get { return m_roDevInf.VolumeUUID; } }
	}
}
