/*
 * Stand-in for the SE and LE LTFS programs. Each serves its drive letter's pipe
 * \\.\pipe\IBM\LinearTapeFileSystem\<letter>: a 12-byte request (mode Mount/Unmount/Terminate/
 * Query, force, purpose) gets a 122-byte reply (ret, media mode, I/O and open counts, error,
 * device name, UUID). The SE program mounts the cartridge loaded in its drive and writes the
 * drive's state into the device table the management service reads; the LE program mounts a
 * library device and reports on its standard output, which the service matches against the
 * patterns the stubs setup writes.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using LtfsMgmtLib.Properties;
using PanelCommon;

namespace LtfsStandIn
{
    public static class CLtfsProgram
    {
        private const string sm_strPipePrefix = @"\\.\pipe\IBM\LinearTapeFileSystem\";
        private const int MOUNT = 1, UNMOUNT = 2, TERMINATE = 3;
        private const int PURPOSE_EJECTED = 5, PURPOSE_ERROR = 6;
        private const int MEDIA_EMPTY = 0, MEDIA_NON_LTFS = 1, MEDIA_LTFS = 2, MEDIA_UNMOUNTED = 7;
        private const uint ERROR_NO_MEDIA_IN_DRIVE = 1112;

        private delegate byte[] DHandleRequest(int nMode, int nPurpose);

        //------------------------------------------------------------
        // SE
        //------------------------------------------------------------
        public static int RunSe(string[] astrArgs)
        {
            string strDevice = astrArgs.Where(s => s.StartsWith("devname=")).Select(s => s.Substring("devname=".Length)).FirstOrDefault();
            string strLetter = astrArgs.LastOrDefault();
            if (strDevice == null || !CState.Read(CState.DRIVES, strDevice).Exists || astrArgs.Length < 2)
            {
                Console.Error.WriteLine("usage: -o devname=<host.bus.target.lun> <drive letter>; no such drive: {0}", strDevice);
                return 1;
            }

            bool flgMounted = false;
            Serve(strLetter, () => flgMounted = MountSe(strDevice, strLetter), (nMode, nPurpose) =>
            {
                CState roCartridge = LoadedCartridge(strDevice);
                if (nMode == MOUNT)
                {
                    flgMounted = MountSe(strDevice, strLetter);
                    return roCartridge.Exists
                        ? Reply(0, flgMounted ? MEDIA_LTFS : MEDIA_NON_LTFS, 0, strDevice, roCartridge["uuid"])
                        : Reply(-1, MEDIA_EMPTY, ERROR_NO_MEDIA_IN_DRIVE, strDevice, "");
                }
                if (nMode == UNMOUNT && nPurpose != PURPOSE_ERROR)
                {
                    flgMounted = false;
                    if (nPurpose == PURPOSE_EJECTED)
                    {
                        WriteDriveState(strDevice, strLetter);
                    }
                }
                int nMedia = !roCartridge.Exists ? MEDIA_EMPTY : flgMounted ? MEDIA_LTFS : MEDIA_UNMOUNTED;
                return Reply(0, nMedia, 0, strDevice, roCartridge["uuid"]);
            });
            return 0;
        }

        private static CState LoadedCartridge(string strDevice)
        {
            return CState.Read(CState.CARTRIDGES, CState.Read(CState.DRIVES, strDevice)["cartridge"]);
        }

        /// <summary>Mounts an LTFS cartridge if one is loaded, and reports the drive's state.</summary>
        private static bool MountSe(string strDevice, string strLetter)
        {
            WriteDriveState(strDevice, strLetter);
            return LoadedCartridge(strDevice)["formatted"] == "1";
        }

        /// <summary>Writes the drive's state and volume into its entry of the device table.</summary>
        private static void WriteDriveState(string strDevice, string strLetter)
        {
            CState roCartridge = LoadedCartridge(strDevice);
            int nDriveState = !roCartridge.Exists ? 1                           // NO_MEDIA
                            : roCartridge["formatted"] != "1" ? 6               // LTFS_UNFORMATTED
                            : roCartridge["write_protected"] == "1" ? 4         // LTFS_WRITE_PROTECTED
                            : roCartridge["consistent"] != "1" ? 7              // LTFS_INCONSISTENT
                            : 3;                                                // LTFS_MEDIA
            // The service writes the drive's entry, with its letter, just before it starts this
            // program, and Mono writes registry changes out within a few seconds: look again for a
            // while. Keys are closed after each use, so that every look reads what is on disk.
            string strTable = InternalResources.REGKEY_LTFSMGR_DEVICETABLE.Substring(InternalResources.REGKEY_LTFSMGR_DEVICETABLE.IndexOf('\\') + 1);
            for (int nTry = 0; nTry < 50; nTry++)
            {
                using (RegistryKey roTable = Registry.LocalMachine.OpenSubKey(strTable))
                {
                    foreach (string strEntry in (roTable == null) ? new string[0] : roTable.GetSubKeyNames())
                    {
                        using (RegistryKey roEntry = roTable.OpenSubKey(strEntry, true))
                        {
                            if (strLetter.Equals(roEntry.GetValue(InternalResources.REGVAL_drive_letter) as string, StringComparison.OrdinalIgnoreCase))
                            {
                                roEntry.SetValue(InternalResources.REGVAL_drive_state, nDriveState);
                                roEntry.SetValue(InternalResources.REGVAL_drive_sub_state, 0);
                                roEntry.SetValue(InternalResources.REGVAL_inconsistency_reason, nDriveState == 7 ? 1 : 0);
                                roEntry.SetValue(InternalResources.REGVAL_UUID, roCartridge["uuid"]);
                                roEntry.SetValue(InternalResources.REGVAL_volume_name, roCartridge["volume_name"]);
                                roEntry.SetValue(InternalResources.REGVAL_volume_serial, roCartridge["volume_serial"]);
                                return;
                            }
                        }
                    }
                }
                Thread.Sleep(100);
            }
        }

        //------------------------------------------------------------
        // LE
        //------------------------------------------------------------
        public static int RunLe(string[] astrArgs)
        {
            string[] astrDevices = CState.Names(CState.CHANGER).ToArray();
            if (astrArgs.Contains("-h") || astrArgs.Contains("-a"))
            {
                Console.WriteLine("usage: LtfsLeStandIn [options] <drive letter>");
                Console.WriteLine("  -o changer_devname=<host.bus.target.lun>  library device (default: {0})", astrDevices.FirstOrDefault() ?? "none");
                Console.WriteLine("  -o device_list                            list the library devices");
                if (astrArgs.Contains("-a"))
                {
                    Console.WriteLine("  -o sync_type=<time|close|unmount>         when the index is written");
                }
                return 0;
            }
            if (astrArgs.Contains("device_list"))
            {
                foreach (string strName in astrDevices)
                {
                    Console.WriteLine("{0} serial={1}", strName, CState.Read(CState.CHANGER, strName)["serial"]);
                }
                return 0;
            }

            string strDevice = astrArgs.Where(s => s.StartsWith("changer_devname=")).Select(s => s.Substring("changer_devname=".Length)).FirstOrDefault() ?? astrDevices.FirstOrDefault();
            string strLetter = (astrArgs.LastOrDefault() ?? "").ToUpper();      // a drive letter in either case
            if (strDevice == null || !astrDevices.Contains(strDevice))
            {
                Console.Error.WriteLine("LTFS12009E Cannot open the library device {0}", strDevice);
                return 2;
            }
            Serve(strLetter, () => Console.WriteLine("LTFS14000I Library device {0} opened, waiting for the mount request", strDevice), (nMode, nPurpose) =>
            {
                if (nMode == MOUNT)
                {
                    Console.WriteLine("LTFS14111I Volume of {0} mounted on {1}", strDevice, strLetter);
                    Console.Error.WriteLine("LTFS14113I Drive {0} is ready", strLetter);
                }
                else if (nMode == TERMINATE)
                {
                    Console.WriteLine("LTFS14112I Volume of {0} unmounted from {1}", strDevice, strLetter);
                }
                return Reply(0, MEDIA_LTFS, 0, strDevice, "");
            });
            return 0;
        }

        //------------------------------------------------------------
        // Pipe
        //------------------------------------------------------------
        /// <summary>Answers requests on the letter's pipe until a Terminate request; dlgReady runs once the pipe takes clients.</summary>
        private static void Serve(string strLetter, Action dlgReady, DHandleRequest dlgHandle)
        {
            WhenListening(strLetter, dlgReady);
            int nMode = 0;
            while (nMode != TERMINATE)
            {
                var roPipe = new NamedPipe(sm_strPipePrefix + strLetter);
                byte[] abyRequest = new byte[12];
                if (roPipe.CreateServer() && roPipe.ReceiveMessage(ref abyRequest, abyRequest.Length))
                {
                    nMode = BitConverter.ToInt32(abyRequest, 0);
                    byte[] abyReply = dlgHandle(nMode, BitConverter.ToInt32(abyRequest, 8));
                    roPipe.SendMessage(abyReply, abyReply.Length);
                }
                else
                {
                    Thread.Sleep(100);
                }
                if (nMode == TERMINATE)
                {
                    roPipe.Close();
                }
                else
                {
                    // The next instance listens before this one closes, so the pipe's name does
                    // not vanish between two requests, as with a server that keeps an instance ready.
                    WhenListening(strLetter, roPipe.Close);
                }
            }
        }

        /// <summary>Runs dlgAction on another thread once an instance of the letter's pipe takes clients.</summary>
        private static void WhenListening(string strLetter, Action dlgAction)
        {
            new Thread(() =>
            {
                while (!NamedPipe.IsAvailable(sm_strPipePrefix + strLetter))
                {
                    Thread.Sleep(10);
                }
                dlgAction();
            }) { IsBackground = true }.Start();
        }

        private static byte[] Reply(int nRet, int nMedia, uint nError, string strDevice, string strUUID)
        {
            byte[] abyReply = new byte[122];
            BitConverter.GetBytes(nRet).CopyTo(abyReply, 0);
            BitConverter.GetBytes(nMedia).CopyTo(abyReply, 4);
            BitConverter.GetBytes(nError).CopyTo(abyReply, 16);
            Encoding.ASCII.GetBytes(strDevice).Take(64).ToArray().CopyTo(abyReply, 20);
            Encoding.ASCII.GetBytes(strUUID).Take(36).ToArray().CopyTo(abyReply, 85);
            return abyReply;
        }
    }
}
