/*
 * Stand-in setup: writes the registry that the services, commands and dialogs read, for a small
 * set of stand-in drives, in SE or LE edition, and seeds the stand-ins' state: two drives with a
 * cartridge each (TAPE01 formatted with three index generations, TAPE02 formatted but left
 * inconsistent), a blank cartridge TAPE03 on the shelf, and two library devices for LE.
 * Mono keeps the registry in the folder named by MONO_REGISTRY_PATH; the stand-ins keep their
 * state in LTFS_STANDIN_DIR (stubs/env.sh sets both). The programs and libraries it names are the
 * stand-ins built into the same folder as this program.
 *
 *   mono bin/LtfsStubSetup.exe [SE|LE]
 *   mono bin/LtfsStubSetup.exe load <host.bus.target.lun> <cartridge>    (an operator loads a cartridge)
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace LtfsStubSetup
{
    public static class CStubSetup
    {
        private const string sm_strLtfs = @"HKEY_LOCAL_MACHINE\SOFTWARE\IBM\LTFS";
        private const string sm_strLtfsMgr = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\LtfsMgr";
        private const string sm_strScsi = @"HKEY_LOCAL_MACHINE\HARDWARE\DEVICEMAP\Scsi";

        /// <summary>The stand-in drives: SCSI target id, serial number, firmware and loaded cartridge, all on port 0, bus 0.</summary>
        public static readonly string[,] Drives = { { "1", "SIM0000001", "C7Q1", "TAPE01" }, { "2", "SIM0000002", "C7P9", "TAPE02" } };

        /// <summary>The stand-in library devices (LE): SCSI target id and serial number.</summary>
        public static readonly string[,] LibraryDevices = { { "5", "LIB0000001" }, { "6", "LIB0000002" } };

        /// <summary>WCF port the management service listens on.</summary>
        public const int NetTcpPort = 48734;

        public static int Main(string[] astrArgs)
        {
            if (astrArgs.Length == 3 && astrArgs[0] == "load")
            {
                return Load(astrArgs[1], astrArgs[2]) ? 0 : 1;
            }
            string strEdition = (astrArgs.Length == 0) ? "SE" : astrArgs[0].ToUpper();
            if (strEdition != "SE" && strEdition != "LE")
            {
                Console.Error.WriteLine("usage: LtfsStubSetup.exe [SE|LE] | load <host.bus.target.lun> <cartridge>");
                return 1;
            }
            Write(strEdition, NetTcpPort);
            Console.WriteLine("Registry written for {0} in {1}", strEdition,
                Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? "Mono's default registry");
            return 0;
        }

        public static void Write(string strEdition, int nPort)
        {
            // Program paths end in ".\<file name>": the code takes the file name after the last
            // Windows separator, Mono starts the program, and the program finds its assemblies in
            // the folder before the last "/".
            Func<string, string> ProgramPath = strName => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + @"/.\" + strName;
            string strState = Environment.GetEnvironmentVariable("LTFS_STANDIN_DIR") ?? "/tmp/ltfs-standin";
            Directory.CreateDirectory(Path.Combine(strState, "work"));
            Directory.CreateDirectory(Path.Combine(strState, "log"));

            SetValue(sm_strLtfs + @"\Version", "Edition", strEdition);
            SetValue(sm_strLtfs + @"\Libraries", "DriveInterface", @"ltfs\libtape-scsilib.dll");
            SetValue(sm_strLtfs + @"\Libraries", "LibraryInterface", @"ltfs\libchanger-scsilib.dll");

            string strMain = sm_strLtfs + @"\Main";
            SetValue(strMain, "LtfsExe", ProgramPath("LtfsSeStandIn.exe"));
            SetValue(strMain, "LtfsExeArgPrefix", "-o devname=");
            SetValue(strMain, "LtfsExeArgSuffix", "");
            SetValue(strMain, "LtfsLeExe", ProgramPath("LtfsLeStandIn.exe"));
            SetValue(strMain, "LtfsLeExeWorkingDirectory", strState);
            SetValue(strMain, "WorkDirectory", Path.Combine(strState, "work"));
            SetValue(strMain, "WorkingDirectory", strState);
            SetValue(strMain, "Backend", "scsilib");
            // what the LE program prints: ready for the mount request, mount failed, mounted (on both streams), unmounted
            SetValue(strMain, "LtfsLeExeMountStdoutMount", new[] { "waiting for the mount request" });
            SetValue(strMain, "LtfsLeExeMountStdoutUnmount", new[] { "Mount failed" });
            SetValue(strMain, "LtfsLeExeMountStdoutTerminate", new[] { "mounted on [A-Z]$" });
            SetValue(strMain, "LtfsLeExeMountStderrTerminate", new[] { "is ready$" });
            SetValue(strMain, "LtfsLeExeUnmountStdoutTerminate", new[] { "unmounted from [A-Z]$" });

            string strPanels = sm_strLtfs + @"\Panels";
            SetValue(strPanels, "FormatExe", ProgramPath("LtfsFormatStandIn.exe"));
            SetValue(strPanels, "CheckExe", ProgramPath("LtfsCheckStandIn.exe"));
            SetValue(strPanels, "NumRecentEventLogs", 20);
            SetValue(strPanels, "RecentLogLevel", new[] { "Error", "Warning", "Information" });

            string strManagement = sm_strLtfs + @"\Management";
            SetValue(strManagement, "NetTcpPort", nPort);
            SetValue(strManagement, "RequesterOpenTimeout", "00:00:10");
            SetValue(strManagement, "RequesterReceiveTimeout", "00:05:00");
            SetValue(strManagement, "RequesterOperationTimeout", "00:05:00");

            // The auto-mount service: no start delay, a look for loaded cartridges every second.
            string strAtMntParameters = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\LtfsAtMntSvc\Parameters";
            SetValue(strAtMntParameters, "DelayOnServiceStart", "00:00:00");
            SetValue(strAtMntParameters, "MediaInsertionCheckInterval", "00:00:01");

            // A fresh machine: the service's device table holds no letters and no states yet.
            Registry.LocalMachine.DeleteSubKeyTree(sm_strLtfsMgr.Substring(sm_strLtfsMgr.IndexOf('\\') + 1) + @"\DeviceTable", false);

            string strLog = sm_strLtfsMgr + @"\Log";
            SetValue(strLog, "LogFileName", Path.Combine(strState, "log", "ltfs.csv"));
            SetValue(strLog, "EventLogLevel", 2);
            SetValue(strLog, "LogFileLevel", 2);
            SetValue(strLog, "LogViewLevel", 2);

            foreach (string strKind in new[] { "drives", "cartridges", "changer" })
            {
                if (Directory.Exists(Path.Combine(strState, strKind)))
                {
                    Directory.Delete(Path.Combine(strState, strKind), true);
                }
                Directory.CreateDirectory(Path.Combine(strState, strKind));
            }
            for (int i = 0; i < Drives.GetLength(0); i++)
            {
                string strLun = string.Format(@"{0}\Scsi Port 0\Scsi Bus 0\Target Id {1}\Logical Unit Id 0", sm_strScsi, Drives[i, 0]);
                SetValue(strLun, "DeviceName", "Tape" + i);
                SetValue(strLun, "DeviceType", "TapePeripheral");
                SetValue(strLun, "Identifier", "STANDIN LTO SIM " + Drives[i, 2]);
                SetValue(strLun, "SerialNumber", Drives[i, 1]);
                WriteState(strState, "drives", "0.0." + Drives[i, 0] + ".0", "serial=" + Drives[i, 1], "vendor=STANDIN",
                    "model=LTO SIM", "firmware=" + Drives[i, 2], "device_name=Tape" + i, "append_only=0", "cartridge=" + Drives[i, 3]);
            }
            for (int i = 0; i < LibraryDevices.GetLength(0); i++)
            {
                WriteState(strState, "changer", "0.0." + LibraryDevices[i, 0] + ".0", "serial=" + LibraryDevices[i, 1],
                    "vendor=STANDIN", "model=LIB SIM", "firmware=L100", "device_name=Changer" + i);
            }
            WriteState(strState, "cartridges", "TAPE01", "formatted=1", "consistent=1", "volume_name=VOL01", "volume_serial=TAPE01",
                "uuid=6f1c2a3e-0000-4000-8000-000000000001", "format_time=2026/12/01 09:00:00",
                "generation.1=2026/12/01 09:00:00.000000000", "generation.2=2026/12/02 10:30:00.000000000", "generation.3=2026/12/03 11:45:00.000000000");
            WriteState(strState, "cartridges", "TAPE02", "formatted=1", "consistent=0", "volume_name=VOL02", "volume_serial=TAPE02",
                "uuid=6f1c2a3e-0000-4000-8000-000000000002", "format_time=2026/12/05 08:00:00", "generation.1=2026/12/05 08:00:00.000000000");
            WriteState(strState, "cartridges", "TAPE03", "formatted=0");
        }

        /// <summary>
        /// Sets a value through a key it closes, so Mono writes it out at once and the programs
        /// started next read it.
        /// </summary>
        private static void SetValue(string strKeyName, string strValueName, object oValue)
        {
            using (RegistryKey roKey = Registry.LocalMachine.CreateSubKey(strKeyName.Substring(strKeyName.IndexOf('\\') + 1)))
            {
                roKey.SetValue(strValueName, oValue);
            }
        }

        private static void WriteState(string strState, string strKind, string strName, params string[] astrLines)
        {
            File.WriteAllLines(Path.Combine(strState, strKind, strName), astrLines);
        }

        /// <summary>Puts a shelf cartridge into an empty drive.</summary>
        public static bool Load(string strDevice, string strCartridge)
        {
            string strState = Environment.GetEnvironmentVariable("LTFS_STANDIN_DIR") ?? "/tmp/ltfs-standin";
            string strDrive = Path.Combine(strState, "drives", strDevice);
            if (!File.Exists(strDrive) || !File.Exists(Path.Combine(strState, "cartridges", strCartridge)))
            {
                Console.Error.WriteLine("No drive {0} or no cartridge {1}", strDevice, strCartridge);
                return false;
            }
            string[] astrLines = File.ReadAllLines(strDrive);
            if (astrLines.Any(s => s.StartsWith("cartridge=") && s.Length > "cartridge=".Length))
            {
                Console.Error.WriteLine("The drive {0} is not empty", strDevice);
                return false;
            }
            File.WriteAllLines(strDrive, astrLines.Where(s => !s.StartsWith("cartridge=")).Concat(new[] { "cartridge=" + strCartridge }));
            Console.WriteLine("Cartridge {0} loaded into {1}", strCartridge, strDevice);
            return true;
        }
    }
}
