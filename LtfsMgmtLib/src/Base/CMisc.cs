/*
 * Static helpers for registry access, command-line and size-string parsing, regex matching and a
 * scan for tape devices. ParseRegistryKeyName splits a full key path into one of the predefined
 * root keys and a subkey path, and DeleteRegistryKeyTree and OpenRegistryKey both go through it.
 * GetRegistryValues reads each named value by its path and converts it to the type of its default,
 * falling back to that default on any failure. The two recursive walkers fill a collection owned
 * by the caller depth-first, opening and disposing each child key in turn. AddUSBDevice appends
 * tape devices found through QueryDosDevice that the caller's list does not already hold.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Microsoft.Win32.SafeHandles;
using System.Collections;
using System.Diagnostics;
using LtfsMgmtRes.Properties;

namespace LtfsMgmtLib.Base
{
	/// <summary>
	/// CMisc
	/// </summary>
	public static class CMisc
	{
		#region Static member

		/// <summary>
		/// CharSet.Auto selects the wide-character CreateFileW on current Windows, and SetLastError
		/// lets AddUSBDevice read the failure code through Marshal.GetLastWin32Error.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(SafeFileHandle hObject);

		/// <summary>
		/// With no CharSet given, marshalling defaults to ANSI, so the buffer holds single-byte
		/// characters, which is why AddUSBDevice reads it with PtrToStringAnsi. The return value is
		/// the count of characters stored, or 0 on failure.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern int QueryDosDevice(string lpDeviceName, IntPtr lpTargetPath, int  ucchMax);

		//-----------------------------
		//	Parse Windows registry key
		//-----------------------------
		public static void ParseRegistryKeyName(string strKeyName, out RegistryKey roRegKeyRoot, out string strSubKey, int nKeysToCutoff = 0)
		{
			roRegKeyRoot = null;
			strSubKey    = "";

			// A name with no "HKEY_" anywhere is rejected here, and a name that contains it but
			// has no matching root still fails at the root lookup below.
			if (0 > strKeyName.IndexOf("HKEY_"))
				throw new ArgumentException(string.Format("Specified registry key name '{0}' does not start with valid root key name.", strKeyName));
			
			string strKeyRoot;

			int rnPos = strKeyName.IndexOf('\\');
			// A backslash at index 0 takes the else branch, so "\HKEY_USERS" becomes a root name
			// that matches nothing and throws.
			if (0 < rnPos)
			{
				strKeyRoot = strKeyName.Substring(0, rnPos);
				strSubKey  = strKeyName.Substring(rnPos+1);
				// Each pass drops the last path segment. For "HKEY_LOCAL_MACHINE\SOFTWARE\A\B"
				// with nKeysToCutoff 1 the subkey is "SOFTWARE\A". With 3, once B and A are
				// removed "SOFTWARE" has no backslash left, so the subkey becomes "" and the loop
				// ends.
				for (int i = 0; i < nKeysToCutoff; i++)
				{
					if (0 > (rnPos = strSubKey.LastIndexOf('\\')))
					{
						strSubKey = "";
						break;
					}
					else
						strSubKey = strSubKey.Remove(rnPos);
				}
			}
			else
			{
				strKeyRoot = strKeyName;
				strSubKey  = "";
			}

			foreach (RegistryKey wrkRegKeyRoot in new RegistryKey[]
				{ Registry.ClassesRoot, Registry.CurrentConfig, Registry.CurrentUser, Registry.LocalMachine,
				  Registry.PerformanceData, Registry.Users })
			{
				// RegistryKey.Name of a predefined root is its full name, such as
				// "HKEY_LOCAL_MACHINE". string.Equals is case-sensitive, so "hkey_local_machine"
				// is not accepted.
				if (wrkRegKeyRoot.Name.Equals(strKeyRoot))
				{
					roRegKeyRoot = wrkRegKeyRoot;
					break;
				}
			}
			if (System.Object.ReferenceEquals(roRegKeyRoot, null))
				throw new ArgumentException(string.Format("Specified registry key name '{0}' does not start with valid root key name.", strKeyName));
		}

		//-----------------------------
		//	Delete registry key tree
		//-----------------------------
		public static void DeleteRegistryKeyTree(string strKeyName, int nKeysToCutoff = 0)
		{
			string strSubKey;
			RegistryKey roRegKeyRoot;
			ParseRegistryKeyName(strKeyName, out roRegKeyRoot, out strSubKey, nKeysToCutoff);

			// Passing false means a subkey that does not exist is ignored instead of throwing.
			roRegKeyRoot.DeleteSubKeyTree(strSubKey, false);
		}

		//-----------------------------
		//	Open registry key
		//-----------------------------
		public static RegistryKey OpenRegistryKey(string strKeyName, bool isWritable = false, int nKeysToCutoff = 0)
		{
			string strSubKey;
			RegistryKey roRegKeyRoot;
			ParseRegistryKeyName(strKeyName, out roRegKeyRoot, out strSubKey, nKeysToCutoff);

			// OpenSubKey returns null when the subkey does not exist, and that null is what the
			// caller receives.
			RegistryKey roRegKey = roRegKeyRoot.OpenSubKey(strSubKey, isWritable);
			if (System.Object.ReferenceEquals(roRegKeyRoot, null))
				throw new ArgumentException(string.Format("Failed to open registry key '{0}'", strKeyName));
			
			return roRegKey;
		}

		//---------------------------------------------
		//	Get default and overridden registry values
		//---------------------------------------------
		public static Dictionary<string, object> GetRegistryValues(Dictionary<string, object> roDefaultValueMap, string strDefaultKeyName = "")
		{
			Dictionary<string, object> roResultValueMap = new Dictionary<string, object>();

			foreach (string strName in roDefaultValueMap.Keys)
			{
				object roDefaultValueWork = roDefaultValueMap[strName];
				object roResultValueWork  = roDefaultValueWork;
				try
				{
					string strKeyName, strValueName;
					// A name with a backslash is a full path, so
					// "HKEY_CURRENT_USER\Software\X\Timeout" reads the value "Timeout" from the
					// key "HKEY_CURRENT_USER\Software\X". A bare name is read from
					// strDefaultKeyName.
					int rnPos = strName.LastIndexOf('\\');
					if (0 <= rnPos)
					{
						strKeyName   = strName.Substring(0, rnPos);
						strValueName = strName.Substring(rnPos+1);
					}
					else
					{
						strKeyName   = strDefaultKeyName;
						strValueName = strName;
					}

					// Registry.GetValue gives the default when the value is missing and null when
					// the key is missing, and the ?? turns that null into the default too. A root
					// name it does not recognise throws ArgumentException, which the catch turns
					// into the default.
					object roRegKeyValue   = Registry.GetValue(strKeyName, strValueName, roDefaultValueWork) ?? roDefaultValueWork;
					string strRegKeyValue = System.Object.ReferenceEquals(roRegKeyValue, null) ? "" : roRegKeyValue.ToString();

					// The target type comes from the default value. A TimeSpan default makes
					// "00:00:30" parse to 30 seconds, and an int default makes "10" parse to 10. A
					// parse failure, or a null default whose GetType throws, leaves the default.
					// Types not listed, such as bool or long, keep the default whatever the
					// registry holds.
					switch (roDefaultValueWork.GetType().Name)
					{
						case "TimeSpan":
							roResultValueWork = TimeSpan.Parse(strRegKeyValue);
							break;
						case "String":
							roResultValueWork = strRegKeyValue;
							break;
						case "Int32":
							roResultValueWork = int.Parse(strRegKeyValue);
							break;
						case "String[]":
							// Registry can store string array as string if the array consists only of one element.
							// However, to simplify following code, we store a single string as a single element array.
							if (!System.Object.ReferenceEquals(roRegKeyValue, null))
								roResultValueWork = roRegKeyValue.GetType().Equals(typeof(string[]))
								                  ? (string[])roRegKeyValue : new string[] { strRegKeyValue };
							break;
						default:
							break;
					}
				}
				catch (Exception)
				{
					// Just use the default value
				}

				roResultValueMap.Add(strName, roResultValueWork);
			}

			return roResultValueMap;
		}

		//-----------------------------
		//	Get all subkey names
		//-----------------------------
		public static void GetAllSubKeyNames(RegistryKey roRegKey, List<string> roLstSubKeyName, int nCurDepth = 0, int nMaxDepth = -1)
		{
			// A negative nMaxDepth means no limit. With nMaxDepth 1, only the direct children of
			// roRegKey are listed, because the recursive call runs at depth 1 and adds nothing.
			if (nMaxDepth < 0 || nCurDepth < nMaxDepth)
			{
				foreach (string strChildKeyName in roRegKey.GetSubKeyNames())
				{
					RegistryKey roChildKey = roRegKey.OpenSubKey(strChildKeyName);
					try
					{
						// OpenSubKey returns null for a listed child that cannot be opened, for
						// example one removed after GetSubKeyNames ran, and that child's subtree
						// is skipped.
						if (null != roChildKey)
						{
							// Names are full paths from the root, added before the key's own
							// children, so a parent always precedes its descendants.
							roLstSubKeyName.Add(roChildKey.Name);
							GetAllSubKeyNames(roChildKey, roLstSubKeyName, nCurDepth+1, nMaxDepth);
						}
					}
					finally
					{
						// Each child handle is disposed only after its whole subtree has been
						// read.
						if (null != roChildKey)
							roChildKey.Dispose();
					}
				}
			}
		}

		//--------------------------------------
		//	Get key and value pairs from subkey
		//--------------------------------------
		public static IDictionary GetKeyValues(RegistryKey roRegKey)
		{
			Hashtable roKeyAndValues = new Hashtable();

			// The unnamed default value of a key appears under the empty-string name.
			foreach (string strValueName in roRegKey.GetValueNames())
				roKeyAndValues[strValueName] = roRegKey.GetValue(strValueName);

			return roKeyAndValues;
		}

		//--------------------------------------
		//	Get all value pair from subkeys
		//--------------------------------------
		public static void GetAllSubKeyValues(RegistryKey roRegKey, Dictionary<string, Dictionary<string, object>> roDictKeyToValue, int nCurDepth = 0, int nMaxDepth = -1)
		{
			// Depth works as in GetAllSubKeyNames, except that the key at the current depth is
			// itself read, so nMaxDepth 1 reads only roRegKey's own values.
			if (nMaxDepth < 0 || nCurDepth < nMaxDepth)
			{
				// Get and add key-value map
				Dictionary<string, object> roDictValueNameToValue = new Dictionary<string, object>();
				foreach (string strValueName in roRegKey.GetValueNames())
					roDictValueNameToValue.Add(strValueName, roRegKey.GetValue(strValueName));
				// Keys without values get no entry. Dictionary.Add throws ArgumentException if
				// roDictKeyToValue already holds the same full key name.
				if (0 < roDictValueNameToValue.Count)
					roDictKeyToValue.Add(roRegKey.Name, roDictValueNameToValue);

				// Get all child keys and add key-value map
				foreach (string strChildKeyName in roRegKey.GetSubKeyNames())
				{
					RegistryKey roChildKey = roRegKey.OpenSubKey(strChildKeyName);
					try
					{
						GetAllSubKeyValues(roChildKey, roDictKeyToValue, nCurDepth+1, nMaxDepth);
					}
					finally
					{
						if (null != roChildKey)
							roChildKey.Dispose();
					}
				}
			}
		}
		//---------------------------------------------------
		//	Get drive letter from argument of process start
		//---------------------------------------------------
		public static string GetDriveLetterArg(string[] astrArgs)
		{
			string strDriveLetter = "";

			if (1 <= astrArgs.Length)
				strDriveLetter = astrArgs[0];
			// Exactly one character is accepted, so "E" is returned as is. "E:", or no argument at
			// all, shows the usage box and yields "".
			if (1 != strDriveLetter.Length)
			{
				string      strAppName   = Process.GetCurrentProcess().ProcessName;
				MessageBox.Show(null, string.Format(StringResources.formUsage_1_Text, strAppName), string.Format(StringResources.formUsage_1_Title, strAppName), MessageBoxButtons.OK);

				strDriveLetter = "";
			}

			return strDriveLetter;
		}
		
		//-----------------------------------------------------------------
		//	Parse values with unit prefix and return the converted numeric
		//-----------------------------------------------------------------
		public static long ParsePrefixMultiplier(string strValue)
		{
			if (strValue == null)
				throw new ArgumentException();

			// The pattern is anchored only at the start, so leading spaces are skipped and
			// anything after the unit letters is ignored. "512K" and "2gb" match, while "100" with
			// no prefix throws FormatException.
			Regex regex = new Regex(@"^\s*(?<num>\d+)(?<prefix>[KMGT])(?<unit>\w*)", RegexOptions.IgnoreCase);
			Match match = regex.Match(strValue);
			if (!match.Success)
				throw new FormatException();

			GroupCollection groups = match.Groups;
			// Digits beyond the range of long make Convert.ToInt64 throw OverflowException.
			long iValue = Convert.ToInt64(groups["num"].Value, 10);
			string strPrefix = groups["prefix"].Value;

			// Multipliers are binary: "512K" gives 512 * 1024 = 524288, and "2G" gives 2 *
			// 1073741824 = 2147483648.
			switch (strPrefix.ToUpper())
			{
				case "K":
					iValue *= (long)(1 <<  10);
					break;
				case "M":
					iValue *= (long)(1 <<  20);
					break;
				case "G":
					iValue *= (long)(1 <<  30);
					break;
				case "T":
					// The shift is done on a long because an int shift count is taken modulo 32,
					// so 1 << 40 on an int would give 256.
					iValue *= (1L <<  40);
					break;
			}
			return iValue;
		}
		
		//-----------------------------------------------------------------
		//	Return true if string matched one of patterns.
		//-----------------------------------------------------------------
		public static bool IsMatchOneOf(string strInput, string[] astrPattern, out string strMatchedPattern)
		{
			bool isMatch = false;
			strMatchedPattern = null;
			if (!System.Object.ReferenceEquals(astrPattern, null))
			{
				// Patterns are tried in array order, and the first match wins and is returned
				// through strMatchedPattern.
				foreach (string strPattern in astrPattern)
				{
					try
					{
						if (Regex.IsMatch(strInput, strPattern))
						{
							isMatch = true;
							strMatchedPattern = strPattern;
							break;
						}
					}
					catch (Exception)
					{
						// A pattern that is not a valid regex, or a null strInput, throws inside
						// Regex.IsMatch. That pattern counts as no match and the loop goes on to
						// the next.
						isMatch = false;
					}
				}
			}
			return isMatch;
		}
		
		public static bool IsLeMode()
		{
			bool isLe = false;
			string strKeyName   = @"HKEY_LOCAL_MACHINE\SOFTWARE\IBM\LTFS\Version";
			string strValueName = "Edition";
			// Registry.GetValue returns null when the key is missing, and the ?? turns that into
			// "", so a missing key or value means not LE.
			string strValue     = (Registry.GetValue(strKeyName, strValueName, "") ?? "").ToString();
			// ToUpper makes the comparison case-insensitive, so "le" and "Le" also count.
			switch (strValue.ToUpper())
			{
				case "LE":
					isLe = true;
					break;
				default:
					isLe = false;
					break;
			}
			return isLe;
		}
		
		//-----------------------------
		//	USBデバイス検出
		//-----------------------------
		public static void AddUSBDevice(ref List<CScsiDeviceInfo> roScsiDevList)
		{
			ILogger roLogger = new CMgmtServerLogger(EMessageLevel.FULL_TRACE);
			roLogger.Trace_EnterFunction();

			roLogger.Trace_Debug("Call QueryDosDevice");
			int    nRet = 0;
			string strAllDevices = null;
			IntPtr nAllDeivcesPtr = IntPtr.Zero;
			try
			{
				// Allocate 64KB string buffer
				nAllDeivcesPtr = Marshal.AllocHGlobal(65536);
				// Passing null as the device name makes QueryDosDevice list every MS-DOS device
				// name, each ended by a null character.
				nRet = QueryDosDevice(null, nAllDeivcesPtr, 65536);
				// A return of 0 means failure, for instance a buffer too small, and triggers one
				// retry with double the size.
				if (nRet == 0)
				{
					// If the buffer was not large enough, allocate 128KB buffer and try once more
					Marshal.FreeHGlobal(nAllDeivcesPtr);
					nAllDeivcesPtr = Marshal.AllocHGlobal(65536*2);
					nRet = QueryDosDevice(null, nAllDeivcesPtr, 65536*2);
					if (nRet == 0)
					{
						roLogger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60247E, Marshal.GetLastWin32Error());
						Marshal.FreeHGlobal(nAllDeivcesPtr);
						roLogger.Trace_ExitFunction();
						return;
					}
				}

				// Convert native pointer to .NET string
				strAllDevices = Marshal.PtrToStringAnsi(nAllDeivcesPtr, nRet);

				// Now free the native memory
				Marshal.FreeHGlobal(nAllDeivcesPtr);
			}
			catch (Exception ex)
			{
				roLogger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60247E, ex.Message);
				if (nAllDeivcesPtr != IntPtr.Zero)
					Marshal.FreeHGlobal(nAllDeivcesPtr);
				roLogger.Trace_ExitFunction();
				return;
			}
			
			try
			{
				// Split the null-separated device names
				string[] alldevices = strAllDevices.Split(new char[] {(char)0});
				if (null == alldevices)
				{
					roLogger.Trace_Debug("alldevices == null");
					return;
				}
				foreach (string adevice in alldevices)
				{
					// StartsWith with ignoreCase false and a null culture compares
					// case-sensitively under the current culture, so "Tape0" matches but "tape0"
					// does not.
					if (adevice.StartsWith("Tape", false, null))
					{
						roLogger.Trace_Debug("Found tape : {0}", adevice);
						// find in ScsiDevList
						bool isFound = false;
						foreach (CScsiDeviceInfo devinfo in roScsiDevList)
						{
							// string.Compare is case-sensitive here, so a list entry "TAPE0" does
							// not stop "Tape0" from being added.
							if (string.Compare(adevice, devinfo.DeviceName) == 0)
							{
								roLogger.Trace_Debug("Already found in ScsiDevList: {0}", adevice);
								isFound = true;
								break;
							}
						}
						if (isFound)
							continue;
						const string strDestinationFilename = @"\\.\{0}";
						string destfile = String.Format(strDestinationFilename, adevice);
						// The device is opened read-only, with shared read and write, to check
						// that it can be opened. The handle is closed again right after the entry
						// is added.
						SafeFileHandle hDevice = CreateFile(destfile, 0x80000000/*GENERIC_READ*/, 0x3/*FILE_SHARE_READ|FILE_SHARE_WRITE*/,
							System.IntPtr.Zero, 0x3/*OPEN_EXISTING*/, 0x80 /*FILE_ATTRIBUTE_NORMAL*/,IntPtr.Zero );

						if (hDevice.IsInvalid)
						{
							// A device that cannot be opened is logged with its Win32 error code,
							// and the scan moves on to the next name.
							roLogger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60246E, destfile, Marshal.GetLastWin32Error());
						}
						else
						{
							roLogger.Trace_Debug("Valid handle:{0}", destfile);
							// The characters after "Tape" become the id, so "Tape12" gives 12. A
							// suffix that is not a number throws FormatException, which the outer
							// catch logs, and the remaining devices are not scanned.
							string strId = adevice.Substring(4);
							int iId = int.Parse(strId);
							// Add to ScsiDevList
							CScsiDeviceInfo roNewScsiDevInfo = new CScsiDeviceInfo(
								254,
								0,
								iId,	// Id: Tape0 -> 0, Tape1 -> 1 ...
								0,
								adevice,
								"TapePeripheral",
								"DUMMY ID",
								"DUMMY NUM");
							roScsiDevList.Add(roNewScsiDevInfo);
							hDevice.Close();
						}
					}
				}
			}
			catch (Exception)
			{
				roLogger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60248E);
			}
			roLogger.Trace_ExitFunction();
		}
		#endregion
	}
}
