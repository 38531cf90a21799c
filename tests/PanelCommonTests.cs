/*
 * Tests the panel library's log reports, LTFS program messages, tool runs, notices and process
 * lookup. Start runs a helper program under mono with its output redirected, so a test can block
 * on its first line before using it. Tests kill the log program in finally, while the notice
 * receiver ends on the close request. The drive test relies on order: G reaches LTFS_MEDIA, and
 * its medium is unmounted so check and format can run on the cartridge. The medium is then
 * remounted and ejected before the refused mounts are counted.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using LtfsApi10;
using PanelCommon;
using Xunit;

namespace LtfsTests
{
    /// <summary>
    /// The panel library as its callers use it, on the stand-ins: the log service and the notice
    /// receiver are started as their users start them.
    /// </summary>
    public class PanelCommonTests
    {
        internal static Process Start(string strProgram)
        {
            // RedirectStandardOutput requires UseShellExecute to be false. Callers read the output
            // to wait for the helper's first line.
            return Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strProgram)) { UseShellExecute = false, RedirectStandardOutput = true });
        }

        private static Func<bool> Stopped(Process roProcess)
        {
            return () => roProcess.HasExited;
        }

        [Fact]
        public void LogReport_ARecordIsReadBackUnderTheDriveItsProcessWasAnnouncedFor()
        {
            CStandIns.Seed();
            Process roLog = Start("LtfsLogStandIn.exe");
            try
            {
                roLog.StandardOutput.ReadLine();        // listening
                string strPid = Process.GetCurrentProcess().Id.ToString();
                LogReport.Send(60101, "before the announcement");
                // 60151 and 60152 name drive T and this process's ID. Only the error logged
                // between them is expected back for T; the lines before and after and the debug
                // line are not.
                LogReport.Send(60151, "T", strPid);
                LogReport.Send(60101, "a \"quoted\" error");
                LogReport.Send(60103, "a debug line");
                LogReport.Send(60152, "T", strPid);
                LogReport.Send(60102, "after the end");
                var alEventLog = new ArrayList();
                // The list is cleared before each read so partial reads do not pile up. The loop
                // polls up to 10 seconds for the log service to write.
                SpinWait.SpinUntil(() => { alEventLog.Clear(); LogReport.ReadRecentLogFile("T", ref alEventLog); return alEventLog.Count > 0; }, 10000);

                var roLog0 = (LogReport.EVENT_LOG)alEventLog.Cast<LogReport.EVENT_LOG>().Single();
                Assert.Equal(60101, roLog0.ID);
                Assert.Equal("Error", roLog0.level);
                // Double quotes in the message are read back as single quotes.
                Assert.Equal("a 'quoted' error", roLog0.message);
            }
            finally
            {
                roLog.Kill();
            }
        }

        [Fact]
        public void LtfsExeMessage_UnmountsAndMountsThroughTheDrivesPipe_ToolsRunOnTheCartridge_DriveInterfaceEjects()
        {
            using (new CServiceProcess("SE"))
            {
                CLtfsObject roLtfs = ApiTests.AssignG();
                var eState = RegistryAccess.DRIVE_STATE.RESET;
                // Waits for the registry to report G as LTFS_MEDIA before device 0 is read from
                // it.
                Assert.True(SpinWait.SpinUntil(() => RegistryAccess.GetDriveState("G", ref eState) && eState == RegistryAccess.DRIVE_STATE.LTFS_MEDIA, 30000));
                int nHost, nBus, nTarget, nLun;
                StringBuilder sbLetter;
                Assert.True(RegistryAccess.ReadDeviceX(0, out nHost, out nBus, out nTarget, out nLun, out sbLetter));
                Assert.Equal("0.0.1.0 G", string.Format("{0}.{1}.{2}.{3} {4}", nHost, nBus, nTarget, nLun, sbLetter));

                var roLtfsExe = new LtfsExeMessage();
                string strErr = "", strDevname;
                bool flgInUse;
                // Unmounting for Format returns the drive's device name, which the tool runs below
                // use as their address.
                Assert.True(roLtfsExe.UnmountMedia("G", LtfsExeMessage.REQUEST_PURPOSE.Format, ref strErr, out strDevname, out flgInUse));
                Assert.Equal("0.0.1.0", strDevname);
                Assert.False(roLtfsExe.MountMedia("Q", ref strErr));        // no LTFS program serves Q

                var roTools = new LtfsTools();
                var alLines = new ArrayList();
                // With the medium unmounted, the check tool reads the cartridge and returns its
                // output lines. Later, an address with no drive makes it return false and fill
                // strErr.
                Assert.True(roTools.KickCheckExeGetList("--backend=scsilib 0.0.1.0", ref alLines, ref strErr, LtfsTools.CHECK_TYPE.CHECK_MEDIA, "G"));
                Assert.Contains(alLines.Cast<string>(), s => s.Contains("Tape serial    : TAPE01"));
                alLines.Clear();
                Assert.True(roTools.KickFormatExe("--device=0.0.1.0 --backend=scsilib --volume-name=\"PANEL\"", ref alLines, ref strErr, "G"));
                Assert.Contains("Volume name is: PANEL", alLines.Cast<string>());
                strErr = "";
                Assert.False(roTools.KickCheckExeGetList("--backend=scsilib 0.0.9.9", ref alLines, ref strErr, LtfsTools.CHECK_TYPE.CHECK_MEDIA, "G"));
                Assert.NotEqual("", strErr);
                // The medium is mounted again so it can be unmounted for the eject.
                Assert.True(roLtfsExe.MountMedia("G", ref strErr));

                Assert.True(roLtfsExe.UnmountMedia("G", LtfsExeMessage.REQUEST_PURPOSE.Eject, ref strErr, out strDevname, out flgInUse));
                // After the cartridge is ejected, UnmountMediaForEjected tells the program the
                // medium is gone, and the registry state moves to NO_MEDIA.
                Assert.True(DriveInterface.EjectCartridge("0.0.1.0"));
                Assert.True(roLtfsExe.UnmountMediaForEjected("G", ref strErr));
                Assert.True(SpinWait.SpinUntil(() => RegistryAccess.GetDriveState("G", ref eState) && eState == RegistryAccess.DRIVE_STATE.NO_MEDIA, 10000));
                Assert.False(DriveInterface.EjectCartridge("0.0.1.0"));     // nothing left to eject

                // The program refuses a mount of the empty drive; each refusal still closes the pipe.
                int nHandles = Directory.GetFileSystemEntries("/proc/self/fd").Length;
                // Open descriptors of this process are counted before and after ten refused
                // mounts. A pipe left open by each call would push the count past nHandles + 4.
                for (int i = 0; i < 10; i++)
                {
                    Assert.False(roLtfsExe.MountMedia("G", ref strErr));
                }
                Assert.StartsWith("[1112]", strErr);
                Assert.InRange(Directory.GetFileSystemEntries("/proc/self/fd").Length, 0, nHandles + 4);

                // Both calls return 0 on the CLtfsObject from ApiTests.AssignG, freeing G before
                // the service stops.
                Assert.Equal(0, roLtfs.Unassign("G"));
                Assert.Equal(0, roLtfs.Terminate());
            }
        }

        [Fact]
        public void NoticeSender_NoticesReachTheReceiver_TheCloseRequestEndsIt()
        {
            CStandIns.Seed();
            // The receiver records what it gets in this file. Deleting it first keeps only this
            // test's lines.
            string strRecord = Path.Combine(CStandIns.StateDir, "notices");
            File.Delete(strRecord);
            Process roReceiver = Start("LtfsNoticeStandIn.exe");
            var roNotice = new NoticeSender();
            string strErr = "";
            // The letter is given as g and recorded as G.
            Assert.True(roNotice.ForceLoad("g"));
            Assert.True(roNotice.OpenConfigPanel(ref strErr));
            Assert.Equal(NoticeSender.return_code.no_error, roNotice.CloseConfigPanel(ref strErr));
            Assert.True(SpinWait.SpinUntil(Stopped(roReceiver), 10000));
            // The lines are sorted before comparing, so the order the receiver wrote them in does
            // not matter.
            Assert.Equal(new[] { "ConfigThread\\wait: 1", "ConfigThread\\wait: 4", "NoticeReceiver: ForceLoad G" }, File.ReadAllLines(strRecord).OrderBy(s => s));

            // With the receiver gone, a second close request gets no answer and returns timeout.
            Assert.Equal(NoticeSender.return_code.timeout, roNotice.CloseConfigPanel(ref strErr));     // nobody receives now
        }

        [Fact]
        public void FindProcess_TerminateProcessEndsTheConfigPanel()
        {
            // A copy of sleep under the config panel's name (Mono names a process by its executable).
            string strProgram = Path.Combine(CStandIns.StateDir, FindProcess.ConfigPanelName);
            // The copy is made only when the file is not already in the state folder.
            if (!File.Exists(strProgram))
            {
                File.Copy("/bin/sleep", strProgram);
            }
            // sleep 60 keeps the process alive far longer than the 10-second waits below.
            Process roPanel = Process.Start(new ProcessStartInfo(strProgram, "60") { UseShellExecute = false });
            Assert.True(SpinWait.SpinUntil(() => FindProcess.DoesProcessExist(FindProcess.ConfigPanelName), 10000));

            // TerminateProcess looks the process up by the same name that DoesProcessExist uses.
            FindProcess.TerminateProcess(FindProcess.ConfigPanelName);

            Assert.True(SpinWait.SpinUntil(Stopped(roPanel), 10000));
            Assert.False(FindProcess.DoesProcessExist(FindProcess.ConfigPanelName));
        }
    }
}
