using System;
using System.IO;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestFramework("LtfsTests.CStandIns", "LtfsTests")]

namespace LtfsTests
{
    /// <summary>
    /// Test framework that, before any test reads the registry, points Mono's registry and the
    /// stand-ins' state at a fresh folder beside the tests and writes the stubs setup (SE) there.
    /// </summary>
    public class CStandIns : XunitTestFramework
    {
        public static readonly string StateDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test-state");

        static CStandIns()
        {
            if (Directory.Exists(StateDir))
            {
                Directory.Delete(StateDir, true);
            }
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(StateDir, "registry"));
            Environment.SetEnvironmentVariable("LTFS_STANDIN_DIR", StateDir);
            Seed();
        }

        /// <summary>Writes the registry and the stand-ins' drives and cartridges afresh.</summary>
        public static void Seed(string strEdition = "SE")
        {
            LtfsStubSetup.CStubSetup.Write(strEdition, LtfsStubSetup.CStubSetup.NetTcpPort + 1);
        }

        public CStandIns(IMessageSink roMessageSink) : base(roMessageSink)
        {
        }
    }
}
