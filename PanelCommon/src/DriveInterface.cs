/*
 * Binds once per process to a table of native tape functions and uses it to eject cartridges. The
 * static constructor reads the library name from the registry and logs it. Only when that name
 * equals "ltfs\\libtape-scsilib.dll" does it call tape_dev_get_win_ops and copy the returned
 * struct into WinTapeOps; otherwise it logs error 60120. EjectCartridge then calls through the
 * eject pointer of that table.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PanelCommon
{
    public class DriveInterface
    {
        private static string dll_name;

        public delegate int EJECT(string device);
        public delegate int CHECK(string device);
        private delegate IntPtr WIN_TAPE_OPS();
        public delegate int GET_APPEND_ONLY_MODE(string device, ref bool enabled);
        public delegate int GET_INFO(string device, out bool supported, StringBuilder deviceName, StringBuilder modelName, StringBuilder vendorName);
        public delegate int SET_APPEND_ONLY_MODE(string device, bool enable);

        /// <summary>
        /// Fields are read in declaration order from the native struct, so their order and the
        /// pointer-sized tmp slot must match the library's layout.
        /// </summary>
        public struct win_tape_ops
        {
            public EJECT eject;
            public CHECK check;
            public IntPtr tmp;
            public GET_INFO get_info;
            public GET_APPEND_ONLY_MODE get_append_only_mode;
            public SET_APPEND_ONLY_MODE set_append_only_mode;
        }
        private static win_tape_ops WinTapeOps;

        [DllImport("ltfs\\libtape-scsilib.dll", EntryPoint = "tape_dev_get_win_ops")]
        private static extern IntPtr tape_dev_get_win_ops();

        static DriveInterface()
        {
            dll_name = RegistryAccess.GetDriveInterface();
            LogReport.Send(60102, String.Format("dll = {0}", dll_name));
            // CompareTo is a case-sensitive culture comparison, so any other spelling or path
            // takes the else branch.
            if (dll_name.CompareTo("ltfs\\libtape-scsilib.dll") == 0)
            {
                //Obtaining interfach data
                IntPtr tape_dev_ptr;
                tape_dev_ptr = tape_dev_get_win_ops();
                WinTapeOps = (win_tape_ops)Marshal.PtrToStructure(tape_dev_ptr, typeof(win_tape_ops));
                if (WinTapeOps.Equals(null))
                {
                    LogReport.Send(60120, Properties.Resources.DriveInterface_1);
                }
            }
            else
            {
                LogReport.Send(60120, String.Format(Properties.Resources.DriveInterface_2, dll_name));
            }
        }

        //=========================================================
        // Function Name	: EjectCartridge
        // Parameter	: string devname (Device name)
        // Return Value	: bool
        // Outline          : To make Drive Eject the Tape Cartdrige
        //=========================================================
        public static bool EjectCartridge(string devname)
        {
            // A non-zero native result means failure. If the library was not bound, eject is a
            // null delegate and the call throws NullReferenceException.
            if (WinTapeOps.eject(devname) != 0)
                return false;
            return true;
        }
    }
} // namespace PanelCommon
