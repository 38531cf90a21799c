/*
 * Declares Win32 interop for reading the local clock and system messages, formats error codes as
 * text, and builds per-drive mutex names. Each mutex name is a fixed prefix plus the uppercased
 * drive letter, so "e" and "E" map to the same name.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace LtfsMgmtLib.AncientCode.PanelCommon
{
    public class Misc
    {
        /// <summary>
        /// Sequential layout with Pack=1 and eight 16-bit fields in this order must match the
        /// structure that GetLocalTime fills in, so fields must not be reordered or resized.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SYSTEMTIME
        {
            public UInt16 wYear;
            public UInt16 wMonth;
            public UInt16 wDayOfWeek;
            public UInt16 wDay;
            public UInt16 wHour;
            public UInt16 wMinute;
            public UInt16 wSecond;
            public UInt16 wMilliseconds;
        };

        [DllImport("kernel32.dll")]
        public static extern void GetLocalTime(ref SYSTEMTIME time);

        [DllImport("kernel32.dll")]
        public static extern uint FormatMessage(uint dwFlags, IntPtr lpSource, uint dwMessageId, uint dwLanguageId, StringBuilder lpBuffer, int nSize, IntPtr Arguments);
        private const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

        /// <summary>
        /// Builds only the numeric form without any system message lookup, e.g. 5 gives
        /// "Win32Error=5".
        /// </summary>
        public static string GetErrorMessage(uint errCode)
        {
            string retMsg = String.Format("Win32Error={0}", errCode);

            return retMsg;
        }

        /// <summary>
        /// The {0} slot in each of these templates is filled by the getters below with the
        /// uppercased drive letter.
        /// </summary>
        private static string panel_mutex_name = "LinearTapeFileSystem_Panels_Exclusive_{0}";
        private static string properties_mutex_name = "LinearTapeFileSystem_Properties_Exclusive_{0}";
        private static string eject_mutex_name = "LinearTapeFileSystem_Eject_Exclusive_{0}";


        /// <summary>
        /// ToUpper makes the result independent of the caller's letter case, e.g. "d" gives
        /// "LinearTapeFileSystem_Panels_Exclusive_D"; a null drive letter throws
        /// NullReferenceException.
        /// </summary>
        public static string GetPanelMutexName(string drive_letter)
        {
            return String.Format(panel_mutex_name, drive_letter.ToUpper());
        }

        public static string GetPropertiesMutexName(string drive_letter)
        {
            return String.Format(properties_mutex_name, drive_letter.ToUpper());
        }

        public static string GetEjectMutexName(string drive_letter)
        {
            return String.Format(eject_mutex_name, drive_letter.ToUpper());
        }
    }
}
