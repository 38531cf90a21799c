/*
 * Example: uses the panel library (PanelCommon) as a panel program would, on a drive letter whose
 * LTFS program runs (the management service starts it when the letter is assigned), with the log
 * service and the notice receiver running. It takes the drive's panel mutex, reads the settings
 * and the device table, logs a record, unmounts the cartridge through the LTFS program, runs the
 * check and format tools on it, mounts it again, sends the notices, ejects the cartridge and
 * reads the drive's recent log lines back.  Usage: PanelCommonExample.exe <letter>
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.Threading;
using PanelCommon;

namespace PanelCommonExample
{
	class Program
	{
		static int Main(string[] astrArgs) {
			string strLetter = astrArgs[0].ToUpper();
			using (var roPanelMutex = new Mutex(false, Misc.GetPanelMutexName(strLetter))) {
				if (!roPanelMutex.WaitOne(0)) {
					Console.WriteLine("A panel of drive {0} is open already.", strLetter);
					return 1;
				}
				string strAddress = PrintSettings(strLetter);
				string strPid = Process.GetCurrentProcess().Id.ToString();
				LogReport.Send(60151, strLetter, strPid);       // this process works on the drive
				LogReport.Send(60102, "PanelCommonExample started");

				var roLtfsExe = new LtfsExeMessage();
				string strErr = "", strDevname;
				bool flgInUse;
				Console.WriteLine("Unmount: {0} {1} device={2}", roLtfsExe.UnmountMedia(strLetter, LtfsExeMessage.REQUEST_PURPOSE.Format, ref strErr, out strDevname, out flgInUse), strErr, strDevname);
				var roTools = new LtfsTools();
				var alLines = new ArrayList();
				Console.WriteLine("Check: {0} {1}", roTools.KickCheckExeGetList("--backend=" + RegistryAccess.GetBackend() + " " + strAddress, ref alLines, ref strErr, LtfsTools.CHECK_TYPE.CHECK_MEDIA, strLetter), strErr);
				foreach (string strLine in alLines) Console.WriteLine("  " + strLine);
				alLines.Clear();
				strErr = "";
				Console.WriteLine("Format: {0} {1}", roTools.KickFormatExe("--device=" + strAddress + " --backend=" + RegistryAccess.GetBackend() + " --volume-name=\"PANEL\"", ref alLines, ref strErr, strLetter), strErr);
				foreach (string strLine in alLines) Console.WriteLine("  " + strLine);
				strErr = "";
				Console.WriteLine("Mount: {0} {1}", roLtfsExe.MountMedia(strLetter, ref strErr), strErr);

				var roNotice = new NoticeSender();
				Console.WriteLine("Notice ForceLoad: {0}", roNotice.ForceLoad(strLetter));
				Console.WriteLine("Notice SetUserName: {0}", roNotice.SetUserName(Environment.UserName));
				strErr = "";
				Console.WriteLine("Notice OpenConfigPanel: {0} {1}", roNotice.OpenConfigPanel(ref strErr), strErr);
				strErr = "";
				NoticeSender.return_code eClosed = roNotice.CloseConfigPanel(ref strErr);
				Console.WriteLine("Notice CloseConfigPanel: {0} {1}", eClosed, strErr);
				if (eClosed != NoticeSender.return_code.no_error && FindProcess.DoesProcessExist(FindProcess.ConfigPanelName)) {
					FindProcess.TerminateProcess(FindProcess.ConfigPanelName);      // the panel did not close itself
				}
				Console.WriteLine("Config panel running: {0}", FindProcess.DoesProcessExist(FindProcess.ConfigPanelName));

				using (var roEjectMutex = new Mutex(false, Misc.GetEjectMutexName(strLetter))) {
					roEjectMutex.WaitOne();
					strErr = "";
					Console.WriteLine("Unmount for eject: {0} {1}", roLtfsExe.UnmountMedia(strLetter, LtfsExeMessage.REQUEST_PURPOSE.Eject, ref strErr, out strDevname, out flgInUse), strErr);
					bool flgEjected = DriveInterface.EjectCartridge(strAddress);
					Console.WriteLine("Eject: {0}", flgEjected);
					strErr = "";
					Console.WriteLine("Ejected told: {0} {1}", roLtfsExe.UnmountMediaForEjected(strLetter, ref strErr), strErr);
					roEjectMutex.ReleaseMutex();
				}

				LogReport.Send(60102, "PanelCommonExample ended");
				Thread.Sleep(500);      // the log service writes the records out
				var alEventLog = new ArrayList();
				LogReport.ReadRecentLogFile(strLetter, ref alEventLog);
				Console.WriteLine("Recent log of drive {0}:", strLetter);
				foreach (LogReport.EVENT_LOG roLog in alEventLog) Console.WriteLine("  {0} {1} {2} {3}", roLog.time, roLog.ID, roLog.level, roLog.message);
				LogReport.Send(60152, strLetter, strPid);
				roPanelMutex.ReleaseMutex();
			}
			return 0;
		}

		/// <summary>Prints the programs the settings name and the device table; returns the letter's device address.</summary>
		static string PrintSettings(string strLetter) {
			Console.WriteLine("LTFS program: {0}", RegistryAccess.GetLtfsExe());
			Console.WriteLine("Format tool: {0}", RegistryAccess.GetFormatExe());
			Console.WriteLine("Check tool: {0}", RegistryAccess.GetCheckExe());
			Console.WriteLine("Log file: {0}", RegistryAccess.GetLogFileName());
			string strAddress = "";
			int nDevices;
			RegistryAccess.ReadNumOfDevices(out nDevices);
			for (int i = 0; i < nDevices; i++) {
				int nHost, nBus, nTarget, nLun;
				StringBuilder sbLetter;
				if (RegistryAccess.ReadDeviceX(i, out nHost, out nBus, out nTarget, out nLun, out sbLetter)) {
					string strDevice = string.Format("{0}.{1}.{2}.{3}", nHost, nBus, nTarget, nLun);
					Console.WriteLine("Device {0}: {1} letter '{2}'", i, strDevice, sbLetter);
					if (sbLetter.ToString() == strLetter) strAddress = strDevice;
				}
			}
			var eState = RegistryAccess.DRIVE_STATE.RESET;
			RegistryAccess.GetDriveState(strLetter, ref eState);
			Console.WriteLine("Drive {0}: {1} {2}", strLetter, strAddress, eState);
			return strAddress;
		}
	}
}
