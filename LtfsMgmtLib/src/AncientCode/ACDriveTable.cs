/*
 * KickLtfsExe launches an external program for the device passed to the constructor, using the
 * path, argument prefix and suffix, and working directory read through RegistryAccess. The started
 * Process stays in ltfs_exe for the caller to use.
 */
using System;
using System.Diagnostics;
using LtfsMgmtLib.AncientCode.LtfsManager;
using LtfsMgmtLib.Server;

namespace LtfsMgmtLib.AncientCode
{
    /// <summary>
    /// Starts the SE LTFS program for one drive: the program path, argument prefix/suffix and
    /// working directory come from the registry, the drive letter goes last on the command line.
    /// </summary>
    class ACDriveTable
    {
        private CLtfsSeDevice m_roDevice;
        public Process ltfs_exe;

        public ACDriveTable(CLtfsSeDevice roDevice)
        {
            m_roDevice = roDevice;
        }

        public bool KickLtfsExe()
        {
            string strArgPrefix, strArgSuffix, strWorkingDir;
            // These registry reads sit outside the try block, so any exception they throw reaches
            // the caller instead of becoming a false result.
            string strLtfsExe = RegistryAccess.GetLtfsExe(out strArgPrefix, out strArgSuffix);
            RegistryAccess.GetWorkDirectory(out strWorkingDir);

            try
            {
                ltfs_exe = new Process();
                ltfs_exe.StartInfo.FileName = strLtfsExe;
                ltfs_exe.StartInfo.Arguments = String.Format("{0}{1}{2} {3}",
                    strArgPrefix, m_roDevice.DottedScsiNotation, strArgSuffix, m_roDevice.DriveLetter);
                ltfs_exe.StartInfo.WorkingDirectory = strWorkingDir;
                ltfs_exe.StartInfo.UseShellExecute = false;
                ltfs_exe.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_DEBUG, strLtfsExe, ltfs_exe.StartInfo.Arguments);
                return ltfs_exe.Start();
            }
            catch (Exception e)
            {
                // Any failure while building or starting the process is logged at warning level
                // and returned as false.
                ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_EXCEPTION, e.Message);
                return false;
            }
        }
    }
}
