using LtfsMgmtLib.Base;

namespace LtfsAtMntSvc
{
    /// <summary>
    /// Logger of the auto-mount service, configured like the other components under the Log key.
    /// </summary>
    public class CLtfsAutoMountServiceLogger : CLogger
    {
        public override bool GetComponentUniqueRegistryName(out string strKeyName, out string strValueName)
        {
            strKeyName = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\LtfsMgr\\Log";
            strValueName = "LogAtMntSvc";
            return true;
        }
    }
}
