/*
 * Small Win32 helpers shared by the panels: reading the local time, turning a Win32 error code
 * into its system message, and building per-drive mutex names. Each name builder fills one
 * template with the upper-cased drive letter, so "e" and "E" give the same name and contend for
 * the same mutex. The class itself never creates or holds a mutex; it only produces names.
 */
using System;
using System.Runtime.InteropServices;

namespace PanelCommon
{
    public class Misc
    {
        /// <summary>
        /// The {0} in each template receives the drive letter, so drive "f" gives
        /// LinearTapeFileSystem_Panels_Exclusive_F.
        /// </summary>
        static string panel_mutex_name = "LinearTapeFileSystem_Panels_Exclusive_{0}";
        static string properties_mutex_name = "LinearTapeFileSystem_Properties_Exclusive_{0}";
        static string eject_mutex_name = "LinearTapeFileSystem_Eject_Exclusive_{0}";

        /// <summary>
        /// Sequential layout with 1-byte packing matches the Win32 SYSTEMTIME of eight 16-bit
        /// fields, so GetLocalTime can fill it by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }; 

        [DllImport("kernel32.dll", EntryPoint = "GetLocalTime")]
        public static extern void GetLocalTime(ref SYSTEMTIME time);

        // Win32エラーメッセージを取得する
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "FormatMessage")]
        public static extern uint FormatMessage(
                uint dwFlags,                 // change Action options   
                IntPtr lpSource,              // soruce type    
                uint dwMessageId,             // error message ID    
                uint dwLanguageId,            // language ID    
                System.Text.StringBuilder lpBuffer,   // error message text buffer   
                int nSize,                    // min size of buffer
                IntPtr Arguments              // string insert data    
        );
        private const uint FORMAT_MESSAGE_FROM_SYSTEM = 4096;
        /// <summary>
        /// Unlike NamedPipe.FormatMessage, this takes the code unsigned and returns only the system
        /// text, without the bracketed code.
        /// </summary>
        public static string GetErrorMessage(uint errCode)
        {
            System.Text.StringBuilder msgText = new System.Text.StringBuilder(255);
            // The return value is ignored, so an unknown code yields an empty string.
            FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM, System.IntPtr.Zero, errCode, 0, msgText, msgText.Capacity, System.IntPtr.Zero);
            return msgText.ToString();
        }

        //ドライブ毎にとり得るパネルの起動は１つ。内部的にはドライブ毎にパネルの起動状況を管理するMutex名を定義し、それを取得する
        //Panelは起動と同時に自分が管理するMutex(panel_mutex_name)を取得し、終了に伴ってMutexを解放する＝＞起動確認はMutexのgetで判定可
        //panel.exe以外は起動の都度登録情報を読みに行くため、panelの起動と連動して排他する必要はない
        //panel.exe はmutexに登録を行っており、getの成功が起動確認となる為、panel以外が登録済みか判定に使う場合には痛し痒しの値（APIがbooleanでの処理をサポートしていないため）
        /*  panelの起動状態を確認する為に使用 */
        public static string GetPanelMutexName(string drive_letter)
        {
            // A null drive letter throws at ToUpper; any string is accepted and upper-cased, not
            // just a single letter.
            return string.Format(panel_mutex_name, drive_letter.ToUpper());
        }

        //ドライブ毎にとり得るパネルの起動は１つ。このMutexを取得できたら該当パネルの起動を許可する。٩(๑❛ᴗ❛๑)۶♬
        /* MountしたデバイスのPropertyが用いるパネルの起動確認用 */
        public static string GetPropertiesMutexName(string drive_letter)
        {
            // Uses its own template, so for the same drive a properties mutex name never matches
            // the panel mutex name.
            return string.Format(properties_mutex_name, drive_letter.ToUpper());
        }

        //ドライブ毎に各種コマンドの排他制御を行い、同一ドライブへの実行は１度に１つ。このMutexを取得できたら該当コマンドの実行を許可する。٩(๑❛ᴗ❛๑)۶♬
        public static string GetEjectMutexName(string drive_letter)
        {
            // For example, "g" gives LinearTapeFileSystem_Eject_Exclusive_G.
            return string.Format(eject_mutex_name, drive_letter.ToUpper());
        }


    }
}
