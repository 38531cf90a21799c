/*
 * Exercises the SE device class end to end: each test reseeds shared state with CStandIns.Seed,
 * lists devices with CreateLtfsDeviceList and picks one by its dotted SCSI address. The tests
 * cover device listing with serial, firmware and media state, a check, format and check sequence
 * on one drive, and parsing of rollback points into generations.
 */
using System.Collections.Generic;
using System.Linq;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Requests;
using LtfsMgmtLib.Server;
using Xunit;

namespace LtfsTests
{
    /// <summary>
    /// SE drives through the service's own device class, on the drive library and tool stand-ins.
    /// </summary>
    public class SeDeviceTests
    {
        /// <summary>
        /// Seeding before listing gives every lookup the same device state; Single throws when the
        /// address matches no device or several, so a wrong address fails at lookup.
        /// </summary>
        private static CLtfsSeDevice Drive(string strAddress)
        {
            CStandIns.Seed();
            return (CLtfsSeDevice)CLtfsSeDevice.CreateLtfsDeviceList().Single(d => d.DottedScsiNotation == strAddress);
        }

        [Fact]
        public void DriveLibrary_ListsTheDrivesWithTheirInfoAndMedia()
        {
            CStandIns.Seed();
            IList<CLtfsDevice> roDevices = CLtfsSeDevice.CreateLtfsDeviceList();

            // Sorting the addresses keeps the comparison independent of the order the list is
            // returned in.
            Assert.Equal(new[] { "0.0.1.0", "0.0.2.0" }, roDevices.Select(d => d.DottedScsiNotation).OrderBy(s => s));
            CLtfsDevice roDrive = roDevices.Single(d => d.DottedScsiNotation == "0.0.1.0");
            Assert.Equal("SIM0000001", roDrive.DriveSerial);
            Assert.Equal("C7Q1", roDrive.DriveFirmware);
            // MediaState is read only after an explicit refresh.
            roDrive.RefreshMediaState();
            Assert.Equal(EMediaState.LOAD, roDrive.MediaState);
        }

        [Fact]
        public void CheckFormatCheck_GiveTheToolsResultLinesAndStatus()
        {
            CLtfsSeDevice roDrive = Drive("0.0.2.0");      // TAPE02: formatted, left inconsistent
            ECheckStatus eStatus;
            string strTimeStamp;

            // The first check must come before Format: it expects Repaired, while the later check
            // expects Consistent.
            roDrive.Check(out eStatus, out strTimeStamp);
            Assert.Equal(ECheckStatus.Repaired, eStatus);

            var roOptions = new CFormatOptions { TapeSerialNumber = "NEW001", TapeVolumeName = "Fresh" };
            List<string> roFormatLines = roDrive.Format(roOptions);
            Assert.Contains("Volume serial number is: NEW001", roFormatLines);

            // The second check's lines confirm the serial and volume name passed to Format.
            List<string> roCheckLines = roDrive.Check(out eStatus, out strTimeStamp);
            Assert.Equal(ECheckStatus.Consistent, eStatus);
            Assert.Contains("Tape Serial Number :NEW001", roCheckLines);
            Assert.Contains("Volume name    : Fresh", roCheckLines);
        }

        [Fact]
        public void RollbackList_ParsesIntoPoints()
        {
            List<CRollbackPoint> roPoints = Drive("0.0.1.0").GetRollbackPoints();

            // Generations come back ordered, so index 1 holds generation 2.
            Assert.Equal(new[] { 1, 2, 3 }, roPoints.Select(p => p.Generation));
            Assert.Equal("2026/12/02 10:30:00", roPoints[1].DateTime);
        }
    }
}
