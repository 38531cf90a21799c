/*
 * Checks the server-side logger and the LTFS process lookup against the folder and registry set up
 * by CStandIns. One test logs with no log reader running and looks for the failure note in the
 * internal log file. Another starts the log program and checks that a prefixed message names its
 * caller. The last starts processes under the LTFS program's file name and checks that
 * FindLtfsProcess matches the last word of their command line.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Server;
using LtfsMgmtRes.Properties;
using Xunit;

namespace LtfsTests
{
    public class HostStandInTests
    {
        [Fact]
        public void LogMessage_WithoutMailslotReader_GoesToTheInternalLogFile()
        {
            string strInternalLog = Path.Combine(CStandIns.StateDir, "log", "ltfs.txt");
            // Only text appended after this offset is examined, so entries earlier tests wrote to
            // the same file do not count.
            long nBefore = File.Exists(strInternalLog) ? new FileInfo(strInternalLog).Length : 0;

            new CMgmtServerLogger().LogMessage(MessageResources.LTFS60232E, "Q");

            Assert.Contains("WriteLog: Invalid Handle", File.ReadAllText(strInternalLog).Substring((int)nBefore));
        }

        [Fact]
        public void LogMessage_ThePrefixNamesTheCallingMethod()
        {
            Process roLog = PanelCommonTests.Start("LtfsLogStandIn.exe");
            try
            {
                // ReadLine blocks until the log program prints its first line, so the message is
                // not sent before it is ready.
                roLog.StandardOutput.ReadLine();        // listening
                new CMgmtServerLogger { IsMessagePrefixOn = true }.LogMessage(MessageResources.LTFS60232E, "P");
                string strLine = null, strLogFile = PanelCommon.RegistryAccess.GetLogFileName();
                // Polls up to 10 seconds for the log file named in the registry to hold a line
                // containing "drive letter P".
                Assert.True(SpinWait.SpinUntil(() => File.Exists(strLogFile) && (strLine = File.ReadLines(strLogFile).LastOrDefault(s => s.Contains("drive letter P"))) != null, 10000));
                Assert.Contains("[HostStandInTests.LogMessage_ThePrefixNamesTheCallingMethod", strLine);
            }
            finally
            {
                roLog.Kill();
            }
        }

        [Fact]
        public void FindLtfsProcess_FindsTheProgramByTheLetterLastOnItsCommandLine()
        {
            // A shell under the file name of the registry's LTFS program, given a drive letter last.
            string strProgram = Path.Combine(CStandIns.StateDir, "LtfsSeStandIn.exe");
            if (!File.Exists(strProgram))
            {
                // A symbolic link to bash gives processes whose executable path is the program
                // file. In bash -c, the word x fills $0, so the drive letter is the last word of
                // the command line.
                Process.Start("ln", string.Format("-s /bin/bash \"{0}\"", strProgram)).WaitForExit();
            }
            Process roOnG = Process.Start(new ProcessStartInfo(strProgram, "-c \"sleep 60; exit\" x G") { UseShellExecute = false });
            Process roOnH = Process.Start(new ProcessStartInfo(strProgram, "-c \"sleep 60; exit\" x H") { UseShellExecute = false });
            try
            {
                foreach (Process roProcess in new[] { roOnG, roOnH })
                {
                    // Waits until /proc shows each child's command line with the script, since
                    // just after Start it may not be there yet.
                    SpinWait.SpinUntil(() => File.ReadAllText("/proc/" + roProcess.Id + "/cmdline").Contains("sleep"), 5000);
                }
                var roDevice = new CLtfsSeDevice();
                int nPID;
                Assert.True(roDevice.FindLtfsProcess("G", out nPID));
                Assert.Equal(roOnG.Id, nPID);
                // K ends no command line, so the lookup returns false.
                Assert.False(roDevice.FindLtfsProcess("K", out nPID));
            }
            finally
            {
                roOnG.Kill();
                roOnH.Kill();
            }
        }
    }
}
