using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using LtfsMgmtLib.Requester;
using LtfsMgmtLib.Requests;

namespace LtfsTests
{
    /// <summary>
    /// The management service started as its user starts it, under mono-service, on freshly seeded
    /// stand-ins; disposing stops it. Also sends requests the way the API does.
    /// </summary>
    public class CServiceProcess : IDisposable
    {
        private readonly Process m_roProcess;

        public CServiceProcess(string strEdition)
        {
            CStandIns.Seed(strEdition);
            string strLock = Path.Combine(CStandIns.StateDir, "LtfsMgmtSvc.lock");
            // Deleted first so every run starts without a lock file; File.Delete does nothing when
            // the file is absent.
            File.Delete(strLock);
            m_roProcess = Process.Start(new ProcessStartInfo("mono-service",
                string.Format("--no-daemon -l:\"{0}\" -m:LtfsMgmtSvc \"{1}\"", strLock, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LtfsMgmtSvc.exe")))
                { UseShellExecute = false });
            // Ready when the service's port takes connections.
            SpinWait.SpinUntil(() =>
            {
                try
                {
                    // The port tried is NetTcpPort + 1, i.e. 48734 + 1 = 48735. Each refused
                    // connection sleeps 200 ms; after 30 s SpinUntil gives up and the constructor
                    // returns anyway.
                    using (new TcpClient("localhost", LtfsStubSetup.CStubSetup.NetTcpPort + 1)) { return true; }
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                    return false;
                }
            }, 30000);
        }

        public static T Send<T>(CMgmtRequester roRequester, T roRequest) where T : CMgmtRequest
        {
            var roResult = (CMgmtAsyncResult)roRequester.PostRequest(roRequest, null, null, true);
            CMgmtRequest.EProgress eProgress;
            // Each loop pass waits up to 60 s for one progress report. A request that keeps
            // reporting without reaching DONE keeps the loop going.
            do
            {
                Assert(roResult.AsyncWaitHandle.WaitOne(60000));
                try
                {
                    // Errors reported by the service are raised here, and SetProcessed still runs
                    // in the finally block when they are.
                    roResult.RequestState.RequestResult.ThrowIfError();
                    eProgress = roResult.RequestState.RequestResult.Progress;
                }
                finally
                {
                    roResult.SetProcessed();
                }
            } while (eProgress != CMgmtRequest.EProgress.DONE);
            return (T)roResult.RequestState.RequestResult;
        }

        /// <summary>
        /// Throws TimeoutException rather than an xUnit failure, so a silent service shows up as a
        /// timeout.
        /// </summary>
        private static void Assert(bool flgCondition)
        {
            if (!flgCondition)
            {
                throw new TimeoutException("The service did not answer.");
            }
        }

        /// <summary>Stops the service and the LTFS programs it started, which would outlive it.</summary>
        public void Dispose()
        {
            // In /proc/<pid>/stat the text after the command name's ')' starts with a space. For
            // "1234 (mono) S 1200 …", the split gives ["", "S", "1200", …], so field 2 is the
            // parent pid, 1200. Only direct children of the service match.
            foreach (string strStat in Directory.GetDirectories("/proc").Select(d => Path.Combine(d, "stat")).Where(File.Exists))
            {
                try
                {
                    string[] astrFields = File.ReadAllText(strStat).Split(')')[1].Split(' ');
                    if (int.Parse(astrFields[2]) == m_roProcess.Id)
                    {
                        // The child's pid is the name of the /proc directory that holds the stat
                        // file.
                        Process.GetProcessById(int.Parse(Path.GetFileName(Path.GetDirectoryName(strStat)))).Kill();
                    }
                }
                catch (Exception)
                {
                    // the process ended meanwhile
                }
            }
            // The service is killed after its children, then waited for so it is gone before the
            // next test seeds state.
            m_roProcess.Kill();
            m_roProcess.WaitForExit();
        }
    }
}
