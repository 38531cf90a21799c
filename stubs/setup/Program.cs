/*
 * Stand-in setup: writes the registry that the services, commands and dialogs read, for a small
 * set of stand-in drives, in SE or LE edition. Mono keeps the registry in the folder named by
 * MONO_REGISTRY_PATH; the stand-ins keep their state in LTFS_STANDIN_DIR (stubs/env.sh sets both).
 * The programs and libraries it names are the stand-ins built into the same folder as this program.
 *
 *   mono bin/LtfsStubSetup.exe [SE|LE]
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace LtfsStubSetup
{
    public static class CStubSetup
    {
        private const string sm_strLtfs = @"HKEY_LOCAL_MACHINE\SOFTWARE\IBM\LTFS";
        private const string sm_strLtfsMgr = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\LtfsMgr";
        private const string sm_strScsi = @"HKEY_LOCAL_MACHINE\HARDWARE\DEVICEMAP\Scsi";

        /// <summary>The stand-in drives: SCSI target id and serial number, all on port 0, bus 0.</summary>
        public static readonly string[,] Drives = { { "1", "SIM0000001" }, { "2", "SIM0000002" } };

        /// <summary>WCF port the management service listens on.</summary>
        public const int NetTcpPort = 48734;

        public static int Main(string[] astrArgs)
        {
            string strEdition = (astrArgs.Length == 0) ? "SE" : astrArgs[0].ToUpper();
            if (strEdition != "SE" && strEdition != "LE")
            {
                Console.Error.WriteLine("usage: LtfsStubSetup.exe [SE|LE]");
                return 1;
            }
            Write(strEdition, NetTcpPort);
            Console.WriteLine("Registry written for {0} in {1}", strEdition,
                Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? "Mono's default registry");
            return 0;
        }

        public static void Write(string strEdition, int nPort)
        {
            // Program paths end in a Windows separator before the file name, which is how the code
            // takes the file name off a path; Mono starts a program given that way.
            Func<string, string> ProgramPath = strName => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + @"\" + strName;
            string strState = Environment.GetEnvironmentVariable("LTFS_STANDIN_DIR") ?? "/tmp/ltfs-standin";
            Directory.CreateDirectory(Path.Combine(strState, "work"));
            Directory.CreateDirectory(Path.Combine(strState, "log"));

            Registry.SetValue(sm_strLtfs + @"\Version", "Edition", strEdition);
            Registry.SetValue(sm_strLtfs + @"\Libraries", "DriveInterface", @"ltfs\libtape-scsilib.dll");
            Registry.SetValue(sm_strLtfs + @"\Libraries", "LibraryInterface", @"ltfs\libchanger-scsilib.dll");

            string strMain = sm_strLtfs + @"\Main";
            Registry.SetValue(strMain, "LtfsExe", ProgramPath("LtfsSeStandIn.exe"));
            Registry.SetValue(strMain, "LtfsExeArgPrefix", "-o devname=");
            Registry.SetValue(strMain, "LtfsExeArgSuffix", "");
            Registry.SetValue(strMain, "LtfsLeExe", ProgramPath("LtfsLeStandIn.exe"));
            Registry.SetValue(strMain, "LtfsLeExeWorkingDirectory", strState);
            Registry.SetValue(strMain, "WorkDirectory", Path.Combine(strState, "work"));
            Registry.SetValue(strMain, "WorkingDirectory", strState);
            Registry.SetValue(strMain, "Backend", "scsilib");

            string strPanels = sm_strLtfs + @"\Panels";
            Registry.SetValue(strPanels, "FormatExe", ProgramPath("LtfsFormatStandIn.exe"));
            Registry.SetValue(strPanels, "CheckExe", ProgramPath("LtfsCheckStandIn.exe"));

            string strManagement = sm_strLtfs + @"\Management";
            Registry.SetValue(strManagement, "NetTcpPort", nPort);
            Registry.SetValue(strManagement, "RequesterReceiveTimeout", "00:05:00");
            Registry.SetValue(strManagement, "RequesterOperationTimeout", "00:05:00");

            string strLog = sm_strLtfsMgr + @"\Log";
            Registry.SetValue(strLog, "LogFileName", Path.Combine(strState, "log", "ltfs.csv"));
            Registry.SetValue(strLog, "EventLogLevel", 2);
            Registry.SetValue(strLog, "LogFileLevel", 2);
            Registry.SetValue(strLog, "LogViewLevel", 2);

            for (int i = 0; i < Drives.GetLength(0); i++)
            {
                string strLun = string.Format(@"{0}\Scsi Port 0\Scsi Bus 0\Target Id {1}\Logical Unit Id 0", sm_strScsi, Drives[i, 0]);
                Registry.SetValue(strLun, "DeviceName", "Tape" + i);
                Registry.SetValue(strLun, "DeviceType", "TapePeripheral");
                Registry.SetValue(strLun, "Identifier", "STANDIN LTO SIM 0001");
                Registry.SetValue(strLun, "SerialNumber", Drives[i, 1]);
            }
        }
    }
}
