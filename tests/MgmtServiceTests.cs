/*
 * Talks to the management service through CMgmtRequester in SE and LE modes, sending requests with
 * CServiceProcess.Send and checking the device lists returned. Each service test opens the
 * requester after CServiceProcess has started the service, and closes it before the service is
 * disposed. The last test seeds the state afresh with no service running, so Open fails.
 */
using System;
using System.Linq;
using System.Threading;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtLib.Requester;
using LtfsMgmtLib.Requests;
using LtfsMgmtLib.Requests.LE;
using LtfsMgmtLib.Server;
using Xunit;

namespace LtfsTests
{
    public class MgmtServiceTests
    {
        [Fact]
        public void Se_ListsDrives_AssignsAndUnassignsALetter_RefusesAnUnknownLetter()
        {
            using (new CServiceProcess("SE"))
            {
                var roRequester = new CMgmtRequester();
                roRequester.Open();

                var roList = CServiceProcess.Send(roRequester, new CGetDeviceListRequest());
                // SE lists its two drives. Sorting the address/serial strings makes the check
                // independent of the order the service returns.
                Assert.Equal(new[] { "0.0.1.0/SIM0000001", "0.0.2.0/SIM0000002" },
                    roList.DeviceList.Select(d => d.DottedScsiNotation + "/" + d.DriveSerial).OrderBy(s => s));

                CLtfsDeviceInfo roDrive = roList.DeviceList.Single(d => d.DottedScsiNotation == "0.0.1.0");
                roDrive.DriveLetter = "G";
                // Setting DriveLetter on a listed device and sending it in a CConfigureRequest
                // assigns the letter; the reply carries the updated list.
                var roAssigned = CServiceProcess.Send(roRequester, new CConfigureRequest(new[] { roDrive }));
                Assert.Equal("G", roAssigned.DeviceList.Single(d => d.DottedScsiNotation == "0.0.1.0").DriveLetter);
                int nPID;
                // The service returns once it started the program, which may not have its own command line yet.
                Assert.True(SpinWait.SpinUntil(() => new CLtfsSeDevice().FindLtfsProcess("G", out nPID), 5000));

                var roCheck = new CCheckRequest();
                roCheck.DriveLetter = "Q";
                // The service's refusal of an unknown letter comes back out of Send as a
                // CMgmtException with the message code first.
                Exception roExc = Assert.Throws<CMgmtException>(() => CServiceProcess.Send(roRequester, roCheck));
                Assert.StartsWith("LTFS60232E", roExc.Message);

                // An empty letter in a configure request unassigns the drive, after which its LTFS
                // program ends within the 10-second wait.
                roDrive.DriveLetter = "";
                CServiceProcess.Send(roRequester, new CConfigureRequest(new[] { roDrive }));
                Assert.True(SpinWait.SpinUntil(() => !new CLtfsSeDevice().FindLtfsProcess("G", out nPID), 10000));
                roRequester.Close();
            }
        }

        [Fact]
        public void Le_ListsTheChangersDrives()
        {
            using (new CServiceProcess("LE"))
            {
                var roRequester = new CMgmtRequester();
                roRequester.Open();

                var roList = CServiceProcess.Send(roRequester, new CLeGetDeviceListRequest());

                Assert.Equal(new[] { "0.0.5.0/LIB0000001", "0.0.6.0/LIB0000002" },
                    roList.DeviceList.Select(d => d.DottedScsiNotation + "/" + d.DriveSerial).OrderBy(s => s));

                // One request gives both drives their letters, and another takes both away.
                foreach (CLtfsDeviceInfo roDevice in roList.DeviceList)
                {
                    // Each device carries the mount arguments for its own changer address,
                    // followed by its letter as the last argument.
                    roDevice.DriveLetter = (roDevice.DottedScsiNotation == "0.0.5.0") ? "G" : "H";
                    roDevice.OptionalArgs = new[] { "-o", "changer_devname=" + roDevice.DottedScsiNotation, roDevice.DriveLetter };
                }
                var roMounted = CServiceProcess.Send(roRequester, new CLeConfigureRequest(roList.DeviceList));
                Assert.Equal(new[] { "G", "H" }, roMounted.DeviceList.Select(d => d.DriveLetter).OrderBy(s => s));
                foreach (CLtfsDeviceInfo roDevice in roMounted.DeviceList)
                {
                    // Clearing every letter and sending the list again unmounts both drives in one
                    // request.
                    roDevice.DriveLetter = "";
                }
                var roUnmounted = CServiceProcess.Send(roRequester, new CLeConfigureRequest(roMounted.DeviceList));
                Assert.All(roUnmounted.DeviceList, d => Assert.Equal("", d.DriveLetter));
                roRequester.Close();
            }
        }

        [Fact]
        public void Requester_WithoutTheService_GivesLtfs60234E()
        {
            // Seeding rewrites the state without starting a service, so nothing answers Open.
            CStandIns.Seed();
            var roExc = Assert.Throws<CMgmtException>(() => new CMgmtRequester().Open());
            Assert.StartsWith("LTFS60234E", roExc.Message);
        }
    }
}
