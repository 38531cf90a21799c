/*
 * Looks up processes by name to test for them, wait for them to start or end, and kill them, each
 * call taking a fresh snapshot from Process.GetProcessesByName. Two methods sort matches by
 * whether reading TotalProcessorTime throws: processes that allow the read count as present, and
 * those that refuse it are the ones killed. The class holds no state.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace PanelCommon
{
    public class FindProcess
    {
        public const String ConfigPanelName = "ConfigPanel";

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        public static bool DoesProcessExist(String processName)
        {
            Process[] proces = Process.GetProcessesByName(processName);
            if (proces.Length == 0)
            {
                return false;
            }
            return true;
        }

        public static bool DoesProcessExistOnDesktop(String processName)
        {
            Process[] proces = Process.GetProcessesByName(processName);

            foreach (Process p in proces)
            {
                bool isSessionSame = true;
                try
                {
                    // Only the read matters; if it throws, this process is skipped and the loop
                    // moves to the next match.
                    long val = p.TotalProcessorTime.Ticks;
                }
                catch
                {
                    isSessionSame = false;
                }
                if (isSessionSame)
                {
                    return true;
                }
            }
            return false;
        }

        public static void WaitProcessStart(String processName)
        {
            // Up to 31 checks one second apart, so about 31 seconds; on timeout it returns with no
            // signal to the caller.
            for (int i=0; i <= 30; i++)
            {
                Process[] proces = Process.GetProcessesByName(processName);
                if (proces.Length > 0)
                {
                    // Waits on the first match only, until that process is idle for input.
                    proces[0].WaitForInputIdle();
                    return;
                }
                else
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }

        public static void WaitProcessEnd(String processName)
        {
            // Up to 11 checks one second apart; returns silently even if the process is still
            // running.
            for (int i=0; i <= 10; i++)
            {
                Process[] proces = Process.GetProcessesByName(processName);
                if (proces.Length == 0)
                {
                    return;
                }
                else
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }

        public static void TerminateProcess(String processName)
        {

            Process[] proces = Process.GetProcessesByName(processName);

            foreach (Process p in proces)
            {
                p.Kill();
            }
        }

        public static void TerminateProcessOnOtherDesktop(String processName)
        {
            Process[] proces = Process.GetProcessesByName(processName);

            foreach (Process p in proces)
            {
                try
                {
                    // This is the reverse of the desktop check: processes that refuse the read are
                    // closed and killed, and readable ones keep running.
                    long val = p.TotalProcessorTime.Ticks;
                }
                catch
                {
                    p.CloseMainWindow();
                    p.Kill();
                }
            }
        }
    }
}
