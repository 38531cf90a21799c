/*
 * Example: uses the API as an outside caller would, for the calls no command makes. It lists the
 * drives, gives the drive at the address a letter if it has none, checks and formats the cartridge,
 * ejects it, waits for the operator to insert a cartridge, loads it and prints each return code
 * and OperationResult.  Usage: ApiExample.exe <letter> <h.b.t.l>
 */
using System;
using System.Threading;
using LtfsApi10;

namespace ApiExample
{
	class Program
	{
		static CLtfsObject sm_roLtfs = new CLtfsObject();

		static int Main(string[] astrArgs) {
			string strLetter = astrArgs[0];
			string strAddress = astrArgs[1];

			Print("Initialize", sm_roLtfs.Initialize());
			ILtfsDrive roDrive = PrintDrives(strAddress);
			if (roDrive == null || roDrive.DriveLetter != strLetter) {
				Print("Assign", sm_roLtfs.Assign(strLetter, strAddress));
			}
			// The LTFS program mounts the cartridge a moment after the letter is assigned.
			for (int i = 0; i < 30 && PrintDrives(strAddress)?.DriveState == "RESET"; i++) {
				Thread.Sleep(1000);
			}
			Print("Check", sm_roLtfs.Check(strLetter));

			CLtfsFormatOption roOpt = new CLtfsFormatOption();
			roOpt.TapeVolumeName = "EXAMPLE";
			roOpt.SizeFilter = "100MB";
			roOpt.NameFilter = "*.mpg:*.avi";
			Print("Format", sm_roLtfs.Format(strLetter, roOpt));
			Print("Eject", sm_roLtfs.Eject(strLetter));

			Console.WriteLine("Insert a cartridge into {0}, then press Enter.", strAddress);
			Console.ReadLine();
			Print("Load", sm_roLtfs.Load(strLetter));
			PrintDrives(strAddress);
			return Print("Terminate", sm_roLtfs.Terminate());
		}

		/// <summary>Prints the drives and returns the one at the address.</summary>
		static ILtfsDrive PrintDrives(string strAddress) {
			ILtfsDrive roFound = null;
			foreach (ILtfsDrive roDrive in sm_roLtfs.Drives) {
				Console.WriteLine("  {0} {1} serial={2} firmware={3} state={4} volume={5}",
					roDrive.DriveAddress, roDrive.DriveLetter, roDrive.DriveSerial, roDrive.DriveFirmware, roDrive.DriveState, roDrive.VolumeName);
				if (roDrive.DriveAddress == strAddress) {
					roFound = roDrive;
				}
			}
			return roFound;
		}

		static int Print(string strCall, int nRc) {
			ILtfsOperationResult roResult = sm_roLtfs.OperationResult;
			Console.WriteLine("{0}: rc={1} lastError={2} operation={3} status={4} time={5}",
				strCall, nRc, sm_roLtfs.LastError, roResult.Operation, roResult.Status, roResult.TimeStamp);
			foreach (object roLine in roResult.Results) {
				Console.WriteLine("  " + roLine);
			}
			return nRc;
		}
	}
}
