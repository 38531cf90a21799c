using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LtfsApi10;
using LtfsAtMntSvc;
using LtfsMgmtLib.Base;
using Xunit;

namespace LtfsTests
{
    /// <summary>
    /// The auto-mount service polling the management service on the stand-ins.
    /// </summary>
    public class AutoMountServiceTests
    {
        /// <summary>The service as mono-service starts and stops it.</summary>
        private class CAutoMountService : CLtfsAutoMountService
        {
            /// <summary>
            /// Start passes an empty argument array, as if the service were started without
            /// parameters.
            /// </summary>
            public void Start() { OnStart(new string[0]); }
            public void Stop() { OnStop(); }
        }

        /// <summary>Keeps the messages the service logs.</summary>
        private class CMessages : ILogger
        {
            /// <summary>
            /// The service logs from its own threads, so LogMessage and Count both lock this list.
            /// </summary>
            public readonly List<string> Lines = new List<string>();
            public bool IsDefaultLogger { get { return false; } }
            public EMessageLevel LogLevel { get; set; }
            public void LogMessage(string strMessage) { lock (Lines) Lines.Add(strMessage); }
            public void LogMessage(string strFormat, params object[] aroArgs) { LogMessage(string.Format(strFormat, aroArgs)); }
            /// <summary>
            /// The message id and level are dropped; every LogMessage overload ends up in the
            /// single-string one, so Count sees all of them.
            /// </summary>
            public void LogMessage(int idMessage, EMessageLevel eLogLevel, string strMessage) { LogMessage(strMessage); }
            /// <summary>
            /// All trace calls are discarded; only LogMessage text is kept.
            /// </summary>
            public void Trace_EnterFunction() { }
            public void Trace_EnterFunction(string strMsg) { }
            public void Trace_EnterFunction(string strFormat, params object[] aroArg) { }
            public void Trace_ExitFunction() { }
            public void Trace_ExitFunction(string strMsg) { }
            public void Trace_ExitFunction(string strFormat, params object[] aroArg) { }
            public void Trace_Debug(string strMsg) { }
            public void Trace_Debug(string strFormat, params object[] aroArg) { }
            /// <summary>
            /// Counts the lines that contain the text at least once, not the number of times the
            /// text appears.
            /// </summary>
            public int Count(string strText) { lock (Lines) return Lines.Count(s => s.Contains(strText)); }
        }

        private static bool WaitForState(CLtfsObject roLtfs, string strState)
        {
            // Up to 100 checks with a 300 ms sleep after each failed one, which is about 30 s
            // before giving up with false.
            for (int i = 0; i < 100; i++, Thread.Sleep(300))
            {
                if (roLtfs.Drives.Cast<ILtfsDrive>().Single(d => d.DriveAddress == "0.0.1.0").DriveState == strState)
                {
                    return true;
                }
            }
            return false;
        }

        [Fact]
        public void ACartridgeLoadedIntoAnAssignedDrive_IsMountedOnce()
        {
            using (new CServiceProcess("SE"))
            {
                CLtfsObject roLtfs = ApiTests.AssignG();
                // The drive is emptied before the service starts, so its first poll finds no
                // cartridge and the later Load is what triggers the mount.
                Assert.Equal(0, roLtfs.Eject("G"));

                var roMessages = new CMessages();
                var roService = new CAutoMountService { Logger = roMessages };
                roService.Start();

                // A blank cartridge: mounted once, the ticks after it leave it be.
                Assert.True(LtfsStubSetup.CStubSetup.Load("0.0.1.0", "TAPE03"));
                Assert.True(WaitForState(roLtfs, "LTFS_UNFORMATTED"));
                // With the setup's one-second check interval, this leaves about three more polls;
                // the count must still be 1 after them.
                Thread.Sleep(3000);
                Assert.Equal(1, roMessages.Count("Loading medium G"));

                // An LTFS cartridge after it.
                Assert.Equal(0, roLtfs.Eject("G"));
                Assert.True(LtfsStubSetup.CStubSetup.Load("0.0.1.0", "TAPE01"));
                Assert.True(WaitForState(roLtfs, "LTFS_MEDIA"));

                // The service is stopped and disposed before the final eject and unassign.
                roService.Stop();
                roService.Dispose();
                Assert.Equal(0, roLtfs.Eject("G"));
                Assert.Equal(0, roLtfs.Unassign("G"));
                Assert.Equal(0, roLtfs.Terminate());
            }
        }
    }
}
