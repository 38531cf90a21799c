/*
 * The static constructor loads the driver DLL named in the registry, calls its exported
 * tape_dev_get_win_ops to get a native table of function pointers, and copies that table into
 * WinTapeOps. Each static method formats host, bus, target and lun as "h.b.t.l" and calls through
 * that table. Results become a MEDIA_PRESENCE value or a bool that is true only for return code 0.
 * If loading fails, the constructor logs the failure and returns, leaving WinTapeOps at its
 * default. CheckCartridgeLoaded and IsLtfsSupported catch exceptions from the native call, while
 * the eject and append-only methods let them propagate.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace LtfsMgmtLib.AncientCode.LtfsManager
{
    class DriveInterface
    {
        /// <summary>
        /// Sequential layout makes the field order match the native table. The tmp slot is read as
        /// a raw pointer and is never called here, but it keeps get_info and the later fields at
        /// their native offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct win_tape_ops
        {
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public EJECT eject;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public CHECK check;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public IntPtr tmp;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public GET_INFO get_info;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public GET_APPEND_ONLY_MODE get_append_only_mode;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public SET_APPEND_ONLY_MODE set_append_only_mode;
        };

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.FunctionPtr)]
        delegate IntPtr WIN_TAPE_OPS();

        /// <summary>
        /// This is the signature of the exported tape_dev_get_win_ops, which takes no arguments and
        /// returns a pointer to the native table.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr DTapeDevGetWinOps();

        /// <summary>
        /// Every device string is marshalled as an ANSI char pointer in the "h.b.t.l" form the
        /// callers build.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int CHECK([MarshalAs(UnmanagedType.LPStr)] string device);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int EJECT([MarshalAs(UnmanagedType.LPStr)] string device);

        /// <summary>
        /// The native side sets supported and fills the four StringBuilders with the drive's names
        /// and firmware version.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int GET_INFO([MarshalAs(UnmanagedType.LPStr)] string device,
                                       out bool supported,
                                       StringBuilder deviceName,
                                       StringBuilder modelName,
                                       StringBuilder vendorName,
                                       StringBuilder firmVersion);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int
            GET_APPEND_ONLY_MODE([MarshalAs(UnmanagedType.LPStr)] string device,
                                 ref bool enabled);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int
            SET_APPEND_ONLY_MODE([MarshalAs(UnmanagedType.LPStr)] string device, bool enable);

        /// <summary>
        /// These are ANSI imports from kernel32 used only to load the driver, resolve its export
        /// and free it.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32", CharSet = CharSet.Ansi, EntryPoint = "GetProcAddress")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32", CharSet = CharSet.Ansi, EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibrary(IntPtr hLibModule);

        private static string dll_name;

        /// <summary>
        /// The module handle stays zero until LoadLibrary succeeds, and the finalizer tests it
        /// before freeing.
        /// </summary>
        private static IntPtr sm_hLibDriver = new IntPtr(0);

        static win_tape_ops WinTapeOps;

        /// <summary>
        /// The runtime runs this type initializer once, before the first use of a static member.
        /// The registry read is outside the try block, and if it throws, every later use of the
        /// type fails with a TypeInitializationException.
        /// </summary>
        static DriveInterface()
        {
            dll_name = RegistryAccess.GetDriveInterface();

            ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_DEBUG, string.Format("dll = {0}", dll_name));

            IntPtr pWinTapeOps;

            try
            {
                sm_hLibDriver = LoadLibrary(dll_name);

                if (IntPtr.Zero.Equals(sm_hLibDriver))
                {
                    throw new System.Exception(string.Format("Failed to load library {0}", dll_name));
                }

                // The export is looked up by its exact name, and a zero address is turned into an
                // exception so it is logged like a load failure.
                IntPtr pfnTapeDevGetWinOps = GetProcAddress(sm_hLibDriver, "tape_dev_get_win_ops");

                if(IntPtr.Zero.Equals(pfnTapeDevGetWinOps))
                {
                    throw new System.Exception(string.Format("Failed to resolve proc address in library {0}", dll_name));
                }

                DTapeDevGetWinOps pfn = (DTapeDevGetWinOps)Marshal.GetDelegateForFunctionPointer(pfnTapeDevGetWinOps, typeof(DTapeDevGetWinOps));

                pWinTapeOps = pfn();
            }
            catch(System.Exception e)
            {
                ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_EXCEPTION, e.Message);
                return;
            }

            // A zero table pointer is logged as event 60005 with no text, and WinTapeOps keeps its
            // default delegates.
            if(IntPtr.Zero.Equals(pWinTapeOps))
            {
               ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_INFO_CONFIGURE_EXIT_UNMOUNT);
               return;
            }

            // PtrToStructure copies the native table once, turning each function pointer into a
            // delegate that later calls reuse.
            WinTapeOps = (win_tape_ops)Marshal.PtrToStructure(pWinTapeOps, typeof(win_tape_ops));
        }

        /// <summary>
        /// When an instance is finalized, the shared driver module is freed, but only if a handle
        /// was obtained.
        /// </summary>
        ~DriveInterface()
        {
            if (!IntPtr.Zero.Equals(sm_hLibDriver))
            {
                FreeLibrary(sm_hLibDriver);
            }
        }

        public static MEDIA_PRESENCE CheckCartridgeLoaded(int host, int bus, int target, int lun)
        {
            StringBuilder device = new StringBuilder();
            device.AppendFormat("{0}.{1}.{2}.{3}", host, bus, target, lun);
            int rv;
            
            ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_DEBUG, "CheckCartridgeLoaded " + device.ToString());

            try
            {
                rv = WinTapeOps.check(device.ToString());
            }
            catch (System.Exception e)
            {
                ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_EXCEPTION, e.Message);
                return MEDIA_PRESENCE.UNKNOWN;
            }

            ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_DEBUG, string.Format("CheckCartridgeLoaded return={0}", rv));
            switch (rv)
            {
                case 0:
                    return MEDIA_PRESENCE.LOAD;
                case 0x5101:
                    return MEDIA_PRESENCE.NEED_INIT;
                case 0x5102:
                    return MEDIA_PRESENCE.NO_MEDIA;
                default:
                    return MEDIA_PRESENCE.UNKNOWN;
            }
        }

        /// <summary> Check if LTFS is supported by this driver. </summary>
        public static bool IsLtfsSupported(SCSI scsi, ref DriveTable dt)
        {
            StringBuilder device = new StringBuilder();
            device.AppendFormat("{0}.{1}.{2}.{3}", scsi.host, scsi.bus, scsi.target, scsi.lun);
            int rv;
            bool supported;
            StringBuilder deviceName = new StringBuilder();
            StringBuilder modelName = new StringBuilder();
            StringBuilder vendorName = new StringBuilder();
            StringBuilder firmVersion = new StringBuilder();

            // Concatenating the get_info delegate writes its type name into the debug entry.
            ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_DEBUG, "IsLtfsSupported " + device.ToString() + " " + WinTapeOps.get_info);

            try
            {
                rv = WinTapeOps.get_info(device.ToString(), out supported, deviceName, modelName, vendorName, firmVersion);
            }
            catch (System.Exception e)
            {
                ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_EXCEPTION, e.Message);
                return false;
            }

            // Codes 0x5005 and 0x5004 return false before supported is read. Every other code,
            // including nonzero ones, falls through to the supported check.
            switch (rv)
            {
                case 0x5005:
                case 0x5004:
                    ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_DEBUG, string.Format("IsLtfsSupported {0} rc=0x{1:X}", device.ToString(), rv));
                    return false;
            }

            if (!supported)
            {
                ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_DEBUG, string.Format("IsLtfsSupported {0} {1}", device.ToString(), supported));
                return false;
            }

            // The DriveTable fields are overwritten only on the success path, so a false result
            // leaves dt as the caller passed it.
            dt.deviceName = deviceName.ToString();
            dt.modelName = modelName.ToString();
            dt.vendorName = vendorName.ToString();
            dt.firmwareVersion = firmVersion.ToString();

            ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_DEBUG, string.Format("DriveInformation {0}, device={1}, model={2}, vendor={3}, firmware={4}"
                , device.ToString(), dt.deviceName, dt.modelName, dt.vendorName, dt.firmwareVersion));
            return true;
        }        

        /// <summary>
        /// Returns true only when the native eject returns 0. An exception from the call is not
        /// caught here.
        /// </summary>
        public static bool EjectMedium(int host, int bus, int target, int lun)
        {
            StringBuilder device = new StringBuilder();
            device.AppendFormat("{0}.{1}.{2}.{3}", host, bus, target, lun);

            ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_DEBUG, string.Format("UnmountMediumForEject {0}", device.ToString()));

            int rv = WinTapeOps.eject(device.ToString());

            ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_DEBUG, string.Format("UnmountMediumForEject return={0}", rv));

            return rv == 0 ? true : false;
        }

        /// <summary>
        /// The native call writes the current mode into setting, and the result is true only for
        /// code 0.
        /// </summary>
        public static bool GetAppendOnlyMode(int host, int bus, int target, int lun, ref bool setting)
        {
            StringBuilder device = new StringBuilder();
            device.AppendFormat("{0}.{1}.{2}.{3}", host, bus, target, lun);

            ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_DEBUG, string.Format("GetAppendOnlyMode {0}", device.ToString()));

            int rv = WinTapeOps.get_append_only_mode(device.ToString(), ref setting);

            // do not log here; important error logs are placed with callers of this function
            return rv == 0 ? true : false;
        }

        /// <summary>
        /// Disables append-only mode only when the read succeeds and reports it enabled. A failed
        /// read returns false, an already-disabled mode returns true without writing, and otherwise
        /// the result of the write is returned. Because setting keeps the value read before
        /// disabling, a caller can later pass it to RestoreAppendOnlyMode.
        /// </summary>
        public static bool DisableAppendOnlyMode(int host, int bus, int target, int lun, ref bool setting)
        {
            StringBuilder device = new StringBuilder();
            device.AppendFormat("{0}.{1}.{2}.{3}", host, bus, target, lun);

            ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_DEBUG, string.Format("DisableAppendOnlyMode {0}", device.ToString()));

            int rv = WinTapeOps.get_append_only_mode(device.ToString(), ref setting);

            ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_DEBUG, string.Format("GetAppendOnlyMode return={0}, current setting={1}", rv, setting));

            if (rv == 0 && setting == true)
            {
                MEDIA_PRESENCE chk = CheckCartridgeLoaded(host, bus, target, lun);

                if (chk == MEDIA_PRESENCE.LOAD)
                {
                    // A loaded cartridge is ejected first. The eject result is ignored, so the
                    // mode is written whether or not the eject succeeded.
                    EjectMedium(host, bus, target, lun); // this should unmount the tape
                }

                rv = WinTapeOps.set_append_only_mode(device.ToString(), false);

                ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_DEBUG, string.Format("Disable AppendOnlyMode return={0}", rv));
            }

            // do not log here; important error logs are placed with callers of this function
            return rv == 0 ? true : false;
        }

        /// <summary>
        /// Reads the current mode into a local and writes setting only when the two differ. The
        /// result is true if the read succeeded and nothing needed changing, or if the write
        /// returned 0.
        /// </summary>
        public static bool RestoreAppendOnlyMode(int host, int bus, int target, int lun, bool setting)
        {
            StringBuilder device = new StringBuilder();
            device.AppendFormat("{0}.{1}.{2}.{3}", host, bus, target, lun);

            ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_DEBUG, string.Format("RestoreAppendOnlyMode {0}", device.ToString()));

            bool current = false;

            int rv = WinTapeOps.get_append_only_mode(device.ToString(), ref current);

            ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_DEBUG, string.Format("GetAppendOnlyMode return={0}, current setting={1}, preserved setting={2}", rv, current, setting));

            if (rv == 0 && bool.Equals(current, setting) == false)
            {
                rv = WinTapeOps.set_append_only_mode(device.ToString(), setting);

                ACLogThread.ServiceWriteEntry(AcLogEvents.LTFS_DEBUG, string.Format("Restore AppendOnlyMode return={0}", rv));
            }

            // do not log here; important error logs are placed with callers of this function
            return rv == 0 ? true : false;
        }
    }
}
