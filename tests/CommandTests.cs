/*
 * Exercises the command classes by calling their Run method in-process and checking both the exit
 * code and the printed text. Run swaps Console.Out and Console.Error for one shared StringWriter,
 * then restores them. The argument test needs no service. The other tests each start a service
 * with CServiceProcess in SE or LE mode and drive it through the commands. Within a test, each
 * call relies on the state earlier calls left behind, such as an assigned and mounted drive.
 */
using System;
using System.IO;
using LtfsApi10;
using LtfsCmdAssign;
using LtfsCmdLeDrives;
using LtfsCmdLeMount;
using LtfsCmdLeUnmount;
using LtfsCmdLib;
using LtfsCmdRollback;
using LtfsCmdUnassign;
using LtfsCmdUnformat;
using Xunit;

namespace LtfsTests
{
    /// <summary>
    /// The SE and LE commands run as their programs run them, through Run, against the service.
    /// </summary>
    public class CommandTests
    {
        /// <summary>Runs the command and gives its exit code and everything it printed.</summary>
        private static int Run(CLtfsCmd roCmd, out string strPrinted, params string[] astrArgs)
        {
            // Both original writers are kept so the finally block can restore them even when Run
            // throws; otherwise later tests would keep writing into this StringWriter.
            TextWriter roOut = Console.Out, roErr = Console.Error;
            var roPrinted = new StringWriter();
            Console.SetOut(roPrinted);
            // Standard error goes to the same writer as standard output, so strPrinted holds
            // errors and normal output interleaved in the order they were written.
            Console.SetError(roPrinted);
            try
            {
                return roCmd.Run(astrArgs);
            }
            finally
            {
                Console.SetOut(roOut);
                Console.SetError(roErr);
                // strPrinted is assigned inside finally, so it is set even when roCmd.Run throws
                // and the exception leaves Run.
                strPrinted = roPrinted.ToString();
            }
        }

        [Fact]
        public void Arguments_HelpPositionalsOptionsAndRequiredOnes()
        {
            string strPrinted;
            // With -h the command returns 0 and prints usage: optional flags in brackets, the
            // required drive letter in angle brackets.
            Assert.Equal(0, Run(new CUnformatCmd(), out strPrinted, "-h"));
            Assert.Contains("[-E] [-LW] <drive letter>", strPrinted);

            // Every argument error below exits with 60237, while the printed message carries its
            // own code. A missing address prints as '', and a three-part address such as 0.0.1 is
            // rejected.
            Assert.Equal(60237, Run(new CAssignCmd(), out strPrinted, "G"));
            Assert.Contains("LTFS60239E The drive address '' is invalid", strPrinted);
            Assert.Equal(60237, Run(new CAssignCmd(), out strPrinted, "G", "0.0.1"));
            Assert.Contains("LTFS60239E The drive address 0.0.1 is invalid", strPrinted);
            Assert.Equal(60237, Run(new CUnassignCmd(), out strPrinted));
            Assert.Contains("LTFS60238E '' is not a drive letter", strPrinted);
            Assert.Equal(60237, Run(new CUnassignCmd(), out strPrinted, "GH"));
            Assert.Contains("LTFS60238E GH is not a drive letter", strPrinted);
            // An extra positional word after the letter is the one reported as the invalid
            // argument.
            Assert.Equal(60237, Run(new CUnassignCmd(), out strPrinted, "G", "H"));
            Assert.Contains("LTFS60240E Invalid argument: H.", strPrinted);
            Assert.Equal(60237, Run(new CUnformatCmd(), out strPrinted, "-X", "G"));
            Assert.Contains("LTFS60240E Invalid argument: -X.", strPrinted);
            // -E takes no value here, so the word after it is reported together with it as "-E x".
            Assert.Equal(60237, Run(new CUnformatCmd(), out strPrinted, "-E", "x", "G"));
            Assert.Contains("LTFS60240E Invalid argument: -E x.", strPrinted);

            // For rollback, -E given without -G is refused, -G with -L is refused, and -G must be
            // followed by a number.
            Assert.Equal(60237, Run(new CRollbackCmd(), out strPrinted, "-E", "G"));
            Assert.Contains("LTFS60240E Invalid argument: -E.", strPrinted);
            Assert.Equal(60237, Run(new CRollbackCmd(), out strPrinted, "-L", "-G", "2", "G"));
            Assert.Contains("LTFS60240E Invalid argument: -G 2.", strPrinted);
            Assert.Equal(60237, Run(new CRollbackCmd(), out strPrinted, "-G", "x", "G"));
            Assert.Contains("LTFS60240E Invalid argument: -G x.", strPrinted);
        }

        [Fact]
        public void AssignAndUnassign_StartAndStopTheLtfsProgram_UnknownOnesGiveTheirCodes()
        {
            using (new CServiceProcess("SE"))
            {
                string strPrinted;
                // An address with no drive behind it exits with 60239, the same number as its
                // message. A lower-case letter is accepted.
                Assert.Equal(60239, Run(new CAssignCmd(), out strPrinted, "G", "0.0.9.9"));
                Assert.Contains("LTFS60239E The drive address 0.0.9.9", strPrinted);
                Assert.Equal(0, Run(new CAssignCmd(), out strPrinted, "g", "0.0.1.0"));
                int nPID;
                // Assign can return before the LTFS program shows up as a process, so the lookup
                // is polled for up to 5 seconds.
                Assert.True(System.Threading.SpinWait.SpinUntil(() => new LtfsMgmtLib.Server.CLtfsSeDevice().FindLtfsProcess("G", out nPID), 5000));

                Assert.Equal(60232, Run(new CUnassignCmd(), out strPrinted, "Q"));
                Assert.Contains("LTFS60232E No drive has the drive letter Q.", strPrinted);
                Assert.Equal(60233, Run(new CUnassignCmd(), out strPrinted, "G"));     // mounted: eject first

                // The eject goes through the CLtfsObject API, which is initialized before the call
                // and terminated after it.
                var roLtfs = new CLtfsObject();
                roLtfs.Initialize();
                Assert.Equal(0, roLtfs.Eject("G"));
                roLtfs.Terminate();
                Assert.Equal(0, Run(new CUnassignCmd(), out strPrinted, "G"));
                // Unassign ends the LTFS program for G; the test waits up to 10 seconds for
                // FindLtfsProcess to stop finding it.
                Assert.True(System.Threading.SpinWait.SpinUntil(() => !new LtfsMgmtLib.Server.CLtfsSeDevice().FindLtfsProcess("G", out nPID), 10000));
            }
        }

        [Fact]
        public void UnformatAndRollback_PrintTheirResults()
        {
            using (new CServiceProcess("SE"))
            {
                string strPrinted;
                Assert.Equal(0, Run(new CAssignCmd(), out strPrinted, "G", "0.0.1.0"));
                Assert.Equal(0, Run(new CAssignCmd(), out strPrinted, "H", "0.0.2.0"));

                // -L prints a header, a dashed rule and one line per generation, each number
                // right-aligned in ten columns under "Generation". Splitting on the newline leaves
                // a final empty element from the trailing newline.
                Assert.Equal(0, Run(new CRollbackCmd(), out strPrinted, "-L", "G"));
                Assert.Equal(new[] { "Generation Date and time", "---------- -------------------------",
                    "         1 2026/12/01 09:00:00", "         2 2026/12/02 10:30:00", "         3 2026/12/03 11:45:00", "" },
                    strPrinted.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
                // After rolling back to generation 2 with -E, the next listing has no line for
                // generation 3.
                Assert.Equal(0, Run(new CRollbackCmd(), out strPrinted, "-G", "2", "-E", "G"));
                Assert.Equal(0, Run(new CRollbackCmd(), out strPrinted, "-L", "G"));
                Assert.DoesNotContain("         3 ", strPrinted);
                // A generation that is not listed gives exit code 60202.
                Assert.Equal(60202, Run(new CRollbackCmd(), out strPrinted, "-G", "7", "G"));

                // Unformat prints exactly a Result header and one line naming the medium in H and
                // the long wipe chosen by -LW.
                Assert.Equal(0, Run(new CUnformatCmd(), out strPrinted, "-E", "-LW", "H"));
                Assert.Equal("Result:" + Environment.NewLine + "The medium TAPE02 was unformatted with a long wipe" + Environment.NewLine, strPrinted);
                Assert.Equal(0, Run(new CUnassignCmd(), out strPrinted, "H"));          // ejected
            }
        }

        [Fact]
        public void LeDrivesMountAndUnmount_RelayTheLtfsProgram_HelpAndNotALetter()
        {
            using (new CServiceProcess("LE"))
            {
                string strPrinted;
                // In LE mode the drive list command takes no positional argument, so X is refused
                // with 60237.
                Assert.Equal(60237, Run(new CLeDrivesCmd(), out strPrinted, "X"));
                Assert.Equal(0, Run(new CLeMountCmd(), out strPrinted, "-h"));
                Assert.Contains("changer_devname=<host.bus.target.lun>  library device (default: 0.0.5.0)", strPrinted);
                Assert.Equal(0, Run(new CLeMountCmd(), out strPrinted, "-o", "changer_devname=0.0.6.0", "GG"));
                // Unlike the SE commands, mount exits 0 for GG while printing the LTFS60238E
                // message followed by the usage text.
                Assert.StartsWith("LTFS60238E GG is not a drive letter." + Environment.NewLine + "usage:", strPrinted);

                // Lower-case h is accepted, and the mounted message reports the letter as H.
                Assert.Equal(0, Run(new CLeMountCmd(), out strPrinted, "-o", "changer_devname=0.0.6.0", "h"));
                Assert.Contains("LTFS14111I Volume of 0.0.6.0 mounted on H", strPrinted);
                Assert.Equal(0, Run(new CLeMountCmd(), out strPrinted, "G"));                 // the program's default device
                Assert.Equal(60244, Run(new CLeMountCmd(), out strPrinted, "-o", "changer_devname=0.0.6.0", "J"));
                Assert.Equal(0, Run(new CLeDrivesCmd(), out strPrinted));
                Assert.Contains("G      0.0.5.0          LIB0000001", strPrinted);
                Assert.Contains("H      0.0.6.0          LIB0000002", strPrinted);

                // An unmounted letter gives 60232. A successful unmount prints only its unmounted
                // message line.
                Assert.Equal(60232, Run(new CLeUnmountCmd(), out strPrinted, "Q"));
                Assert.Equal(0, Run(new CLeUnmountCmd(), out strPrinted, "H"));
                Assert.Equal("LTFS14112I Volume of 0.0.6.0 unmounted from H" + Environment.NewLine, strPrinted);
                Assert.Equal(0, Run(new CLeUnmountCmd(), out strPrinted, "G"));
            }
        }
    }
}
