using LtfsMgmtLib.Base;

namespace LtfsApi10
{
	/// <summary>
	/// Logger of the API object, configured like the other components under the Log key.
	/// </summary>
	public class CLtfsObjectLogger : CLogger
	{
		public override bool GetComponentUniqueRegistryName(out string strKeyName, out string strValueName) {
			strKeyName = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\LtfsMgr\\Log";
			strValueName = "LogApi";
			return true;
		}
	}
}
