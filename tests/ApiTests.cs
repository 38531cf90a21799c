using System.Linq;
using System.Threading;
using LtfsApi10;
using Xunit;

namespace LtfsTests
{
    /// <summary>
    /// The API as an outside caller uses it, against the service on the stand-ins.
    /// </summary>
    public class ApiTests
    {
        /// <summary>Initializes the API and gives drive 0.0.1.0 the letter G, ready once its LTFS program mounted TAPE01.</summary>
        internal static CLtfsObject AssignG()
        {
            var roLtfs = new CLtfsObject();
            Assert.Equal(0, roLtfs.Initialize());
            Assert.Equal(0, roLtfs.Assign("G", "0.0.1.0"));
            // SpinUntil gives up after 30 s and the helper returns either way, so a drive that
            // never reaches LTFS_MEDIA only shows up in the caller's later asserts.
            SpinWait.SpinUntil(() => State(roLtfs) == "LTFS_MEDIA", 30000);
            return roLtfs;
        }

        private static string State(CLtfsObject roLtfs)
        {
            // Single throws unless exactly one drive has this address.
            return roLtfs.Drives.Cast<ILtfsDrive>().Single(d => d.DriveAddress == "0.0.1.0").DriveState;
        }

        [Fact]
        public void CheckAndFormat_GiveTheToolsResults_BadSizeUnitAndUnknownLetterAreRefused()
        {
            using (new CServiceProcess("SE"))
            {
                CLtfsObject roLtfs = AssignG();

                // The seeded TAPE01 is marked consistent=1, so the check reports Consistent, and
                // its serial TAPE01 appears in the tool output.
                Assert.Equal(0, roLtfs.Check("G"));
                Assert.Equal("Check", roLtfs.OperationResult.Operation);
                Assert.Equal("Consistent", roLtfs.OperationResult.Status);
                Assert.Contains("Tape Serial Number :TAPE01", roLtfs.OperationResult.Results);

                var roOpt = new CLtfsFormatOption { TapeVolumeName = "Fresh", SizeFilter = "100XB" };
                // "XB" is not a known size unit, so the whole format is refused with 60237; "100
                // MB" passes.
                Assert.Equal(60237, roLtfs.Format("G", roOpt));
                roOpt.SizeFilter = "100 MB";
                Assert.Equal(0, roLtfs.Format("G", roOpt));
                Assert.Contains("Volume name is: Fresh", roLtfs.OperationResult.Results);

                // Q was never assigned, so the call gives 60232, and LastError keeps that same
                // code.
                Assert.Equal(60232, roLtfs.Check("Q"));
                Assert.Equal(60232, roLtfs.LastError);

                // The cartridge is ejected before unassigning, because the second test shows that
                // Unassign is refused while a cartridge sits in the drive.
                Assert.Equal(0, roLtfs.Eject("G"));
                Assert.Equal(0, roLtfs.Unassign("G"));
                Assert.Equal(0, roLtfs.Terminate());
            }
        }

        [Fact]
        public void EjectAndLoad_FollowTheDriveState_AMethodTheStateForbidsGivesLtfs60233E()
        {
            using (new CServiceProcess("SE"))
            {
                CLtfsObject roLtfs = AssignG();

                Assert.Equal(0, roLtfs.Eject("G"));
                Assert.Equal("NO_MEDIA", State(roLtfs));
                Assert.Equal(60233, roLtfs.Check("G"));

                // Load only succeeds on an empty drive, so it has to come after the eject; TAPE03
                // is seeded with formatted=0, which makes the drive report LTFS_UNFORMATTED.
                Assert.True(LtfsStubSetup.CStubSetup.Load("0.0.1.0", "TAPE03"));
                Assert.Equal(0, roLtfs.Load("G"));
                Assert.Equal("LTFS_UNFORMATTED", State(roLtfs));
                // LTFS_UNFORMATTED does not allow Unassign, so it gives 60233, the same code Check
                // gave under NO_MEDIA.
                Assert.Equal(60233, roLtfs.Unassign("G"));

                Assert.Equal(0, roLtfs.Eject("G"));
                Assert.Equal(0, roLtfs.Unassign("G"));
                Assert.Equal(0, roLtfs.Terminate());
            }
        }
    }
}
