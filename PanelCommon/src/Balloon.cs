/*
 * Shows and hides the balloon tip of a Win32 edit control by sending it the edit-control balloon
 * messages through user32 SendMessage. ShowBalloonTip packs the title and text into a marshaled
 * EDITBALLOONTIP passed by reference as lParam. HideBalloonTip carries no data, so it uses the
 * overload that takes a plain pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PanelCommon{
    // Class for Balloon function.
    public class Balloon
    {
        private const int ECM_FIRST = 0x1500;
        /// <summary>
        /// ECM_FIRST + 3 gives 0x1503 and ECM_FIRST + 4 gives 0x1504, the show and hide requests an
        /// edit control answers.
        /// </summary>
        private const int EM_SHOWBALLOONTIP = ECM_FIRST + 3;
        private const int EM_HIDEBALLOONTIP = ECM_FIRST + 4;
        
        private struct EDITBALLOONTIP
        {
            public int cbStruct;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Title;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Text;
            public int Icon;
        }

        /// <summary>
        /// Show balloon tip on the passed handle of control, e.g. TextBox.
        /// </summary>     
        public static void ShowBalloonTip(IntPtr handle, string title, string text)
        {
            EDITBALLOONTIP tip = new EDITBALLOONTIP();
            // cbStruct must hold the marshaled size of the struct for the message to be honoured,
            // so it is set before sending; Icon is left at 0.
            tip.cbStruct = Marshal.SizeOf(typeof(EDITBALLOONTIP));
            tip.Title = title;
            tip.Text = text;
            SendMessage(handle, EM_SHOWBALLOONTIP, IntPtr.Zero, ref tip);
        }

        /// <summary>
        /// Hide balloon tip from the passed handle of control, e.g. TextBox.
        /// </summary>        
        public static void HideBalloonTip(IntPtr handle)
        {
            SendMessage(handle, EM_HIDEBALLOONTIP, IntPtr.Zero, IntPtr.Zero);
        }

        [SuppressUnmanagedCodeSecurity]
        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern bool SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref EDITBALLOONTIP lParam);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("user32")]
        private static extern bool SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
    }
} // PanelCommon
