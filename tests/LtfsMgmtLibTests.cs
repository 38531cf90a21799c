/*
 * Unit tests of the management library that need no service. They cover format option checks and
 * the policy text, block size parsing, the SCSI registry key regex, rollback point lines and
 * message codes. They also cover data contract round trips of requests. RoundTrip serializes
 * through a DataContractSerializer built for the CMgmtRequest base class, so each derived request
 * read back shows that the serializer knows that subclass.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtLib.Properties;
using LtfsMgmtLib.Requests;
using LtfsMgmtLib.Requests.LE;
using Xunit;

namespace LtfsTests
{
    public class LtfsMgmtLibTests
    {
        [Fact]
        public void FormatOptions_SerialAndVolumeName()
        {
            var roOptions = new CFormatOptions();
            // A fresh set of options with nothing entered counts as valid.
            Assert.True(roOptions.IsValid);

            roOptions.TapeSerialNumber = "ABC123";
            Assert.True(roOptions.IsTapeSerialNumberValid);
            // ABC123 is accepted but fails when lower-cased, cut to five characters, grown to
            // seven or given a hyphen. An invalid serial also makes the whole set invalid.
            foreach (string strSerial in new[] { "abc123", "ABC12", "ABC1234", "AB-123" })
            {
                roOptions.TapeSerialNumber = strSerial;
                Assert.False(roOptions.IsTapeSerialNumberValid, strSerial);
                Assert.False(roOptions.IsValid, strSerial);
            }

            roOptions.TapeSerialNumber = "";
            // 255 characters is accepted and 256 is not; a colon in the name also makes the set
            // invalid.
            roOptions.TapeVolumeName = new string('v', 255);
            Assert.True(roOptions.IsTapeVolumeNameValid);
            roOptions.TapeVolumeName = new string('v', 256);
            Assert.False(roOptions.IsTapeVolumeNameValid);
            roOptions.TapeVolumeName = "vol:1";
            Assert.False(roOptions.IsValid);
        }

        [Fact]
        public void FormatOptions_FiltersMakeThePolicy()
        {
            var roOptions = new CFormatOptions();
            roOptions.NameFilter = "*.txt";
            Assert.False(roOptions.IsFiltersValid);      // a name filter needs a size
            Assert.Equal("", roOptions.Policy);

            // The leading zero is dropped and MiB is written as M. The space-separated name
            // patterns are joined with colons after the size.
            roOptions.SizeFilter = "0100";
            roOptions.SizeFilterUnit = "MiB";
            roOptions.NameFilter = "*.txt *.log";
            Assert.True(roOptions.IsValid);
            Assert.Equal("size=100M/name=*.txt:*.log", roOptions.Policy);

            // Zero, a negative number and a size with a letter in it are each refused.
            foreach (string strSize in new[] { "0", "-5", "12x" })
            {
                roOptions.SizeFilter = strSize;
                Assert.False(roOptions.IsFiltersValid, strSize);
            }
            roOptions.NameFilter = "";
            Assert.False(roOptions.IsFiltersValid);      // a size that is not a number, without a name filter
            roOptions.SizeFilter = "1";
            // TB is not an accepted unit, while K is. A name filter of 256 characters fails on its
            // own.
            roOptions.SizeFilterUnit = "TB";
            Assert.False(roOptions.IsFiltersValid);
            roOptions.SizeFilterUnit = "K";
            roOptions.NameFilter = new string('n', 256);
            Assert.False(roOptions.IsNameFilterValid);
        }

        [Fact]
        public void BlockSizes_ParseWithTheirPrefix()
        {
            var roOptions = new CFormatOptions();
            // The default block size parses to 512 << 10, that is 524288. "1MB" gives 1 << 20, a
            // lower-case g works as well, and a plain number without a prefix throws
            // FormatException.
            Assert.Equal(512L << 10, CMisc.ParsePrefixMultiplier(roOptions.DefaultBlockSize));
            Assert.Equal(1L << 20, CMisc.ParsePrefixMultiplier("1MB"));
            Assert.Equal(2L << 30, CMisc.ParsePrefixMultiplier("2g"));
            Assert.Throws<FormatException>(() => CMisc.ParsePrefixMultiplier("512"));
        }

        [Fact]
        public void ScsiKeyName_GivesTheAddress()
        {
            var roRegex = new Regex(InternalResources.REGEX_SCSI_LUN, RegexOptions.IgnoreCase);
            // The key path names port 2, bus 0, target 13 and LUN 0 under the SCSI device map key.
            // The named groups return those four numbers, which format as 2.0.13.0.
            Match roMatch = roRegex.Match(InternalResources.REGKEY_DEVICEMAP_SCSI + @"\Scsi Port 2\Scsi Bus 0\Target Id 13\Logical Unit Id 0");
            Assert.True(roMatch.Success);
            var roAddress = new CScsiAddress(
                Convert.ToInt32(roMatch.Groups["port"].Value), Convert.ToInt32(roMatch.Groups["bus"].Value),
                Convert.ToInt32(roMatch.Groups["target"].Value), Convert.ToInt32(roMatch.Groups["lun"].Value));
            Assert.Equal("2.0.13.0", roAddress.DottedScsiNotation);
            // The dotted-string constructor takes the fourth part as the LUN.
            Assert.Equal(10, new CScsiAddress("0.0.1.10").Lun);
            Assert.False(new CScsiAddress().Equals(roAddress));     // a set without values is not one with them

            // A path that stops at the target, with no Logical Unit Id part, does not match.
            Assert.False(roRegex.IsMatch(InternalResources.REGKEY_DEVICEMAP_SCSI + @"\Scsi Port 2\Scsi Bus 0\Target Id 13"));
        }

        [Fact]
        public void RollbackPointLines_Parse()
        {
            var roRegex = new Regex(InternalResources.REGEX_PARSE_ROLLBACK_POINT);
            // Generation 12 is captured. The date and time groups together give the time to whole
            // seconds, leaving out the fraction and the zone.
            Match roMatch = roRegex.Match("Rollback point 12 (2026/12/18 10:20:30.123456789 UTC)");
            Assert.True(roMatch.Success);
            Assert.Equal("12", roMatch.Groups["generation"].Value);
            Assert.Equal("2026/12/18 10:20:30", string.Format("{0} {1}", roMatch.Groups["date"], roMatch.Groups["time"]));

            // A line without a rollback point and generation does not match.
            Assert.False(roRegex.IsMatch("close: rollback points listed"));
        }

        [Fact]
        public void LogMessage_CodeGivesIdAndLevel()
        {
            string strPrefix, strBody;
            int nId;
            EMessageLevel eLevel;
            // From the code, ParseMessage takes the number 60232 and, from the trailing E, the
            // ERROR level. The body is the text after the code and its space.
            new CLogger().ParseMessage("LTFS60232E No drive has the drive letter Q.", out strPrefix, out nId, out eLevel, out strBody);
            Assert.Equal(60232, nId);
            Assert.Equal(EMessageLevel.ERROR, eLevel);
            Assert.Equal("No drive has the drive letter Q.", strBody);
        }

        [Fact]
        public void Fault_CarriesMessageAndExitCodeBackToTheClient()
        {
            // The exit code travels in the exception's Data under the key that GetDataKeyName
            // gives for ExitCode.
            var roExc = new CMgmtException("LTFS60033E The LTFS program failed.");
            string strKey = CMgmtException.GetDataKeyName(CMgmtException.EDataKey.ExitCode);
            roExc.Data[strKey] = 3;
            var roRequest = new CCheckRequest();
            roRequest.LastFault = new CMgmtFault(roExc);

            // After the round trip, ThrowIfError raises the fault again on the receiving side with
            // the same message and exit code.
            CMgmtRequest roReceived = RoundTrip(roRequest);
            Exception roClientExc = Assert.Throws<CMgmtException>(() => roReceived.ThrowIfError());
            Assert.Equal(roExc.Message, roClientExc.Message);
            // Convert.ToInt32 lets the check pass whatever numeric type the value is read back as.
            Assert.Equal(3, Convert.ToInt32(roClientExc.Data[strKey]));
        }

        [Fact]
        public void LeRequests_TravelAsManagementRequests()
        {
            Assert.IsType<CLeGetDeviceListRequest>(RoundTrip(new CLeGetDeviceListRequest()));
            Assert.IsType<CLeMountHelpRequest>(RoundTrip(new CLeMountHelpRequest()));
            var roDevice = new CLtfsDeviceInfo();
            roDevice.DriveLetter = "q";
            var roConfigure = (CLeConfigureRequest)RoundTrip(new CLeConfigureRequest(new[] { roDevice }));
            // The letter was set as q and comes back as Q.
            Assert.Equal("Q", roConfigure.DeviceList[0].DriveLetter);
        }

        /// <summary>
        /// Serializes the request the way the service contract carries it.
        /// </summary>
        private static CMgmtRequest RoundTrip(CMgmtRequest roRequest)
        {
            // The serializer is built for the base class, so the type recorded in the stream
            // decides which subclass ReadObject creates.
            var roSerializer = new DataContractSerializer(typeof(CMgmtRequest));
            using (var roStream = new MemoryStream())
            {
                roSerializer.WriteObject(roStream, roRequest);
                // Rewinds so ReadObject starts at the beginning of what was just written.
                roStream.Position = 0;
                return (CMgmtRequest)roSerializer.ReadObject(roStream);
            }
        }
    }
}
