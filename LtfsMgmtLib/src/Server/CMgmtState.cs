/*
 * Keeps the management server's live device map and its per-device locks. Initialize builds the
 * map from a freshly created device map and the registry, applies saved drive-letter assignments,
 * and deletes default-icon entries for letters no device holds; Terminate cleans icons and empties
 * the map. RefreshLtfsDeviceMap compares a fresh map against the current one and applies
 * additions, removals and media-state updates, while RefreshMediaState recomputes media states
 * alone. The nested CDeviceLockMap grants counted, reentrant locks per SCSI address to requesters
 * and drops locks whose owning process has ended.
 */
using System;
using System.Collections.Generic;

using LtfsMgmtLib.Base;
using LtfsMgmtLib.Requester;
using LtfsMgmtRes.Properties;

namespace LtfsMgmtLib.Server
{
	public class CMgmtState : CBase
	{
		/// <summary>
		/// Fixed at construction; it blanks the registry drive letters in Initialize and is passed
		/// to CreateLtfsDeviceMap on every refresh.
		/// </summary>
		private bool m_isLeMode;
		/// <summary>
		/// Keyed by dotted SCSI address; RefreshLtfsDeviceMap removes and adds entries by
		/// DottedScsiNotation, so each key must equal its device's DottedScsiNotation.
		/// </summary>
		private CLtfsDeviceMap m_roLtfsDeviceMap = new CLtfsDeviceMap();
		private CDeviceLockMap m_roDeviceLockMap = new CDeviceLockMap();

		public CMgmtState(bool isLeMode = false)
		{
			m_isLeMode = isLeMode;
			this.Logger = new CMgmtServerLogger();
		}
		public CLtfsDeviceMap DeviceMap { get { return m_roLtfsDeviceMap; } }
		public CDeviceLockMap DeviceLockMap { get { return m_roDeviceLockMap; } }
		public bool IsLeMode { get { return m_isLeMode;  }}

		public void Initialize()
		{
			this.Logger.Trace_EnterFunction();

			try
			{
				// Saved drive-letter assignments; in LE mode every entry's letter is blanked, so
				// the later ApplyDriveLetterAssignment receives only empty letters.
				IList<CLtfsDeviceInfo> roLtfsDeviceList = CLtfsDeviceInfo.CreateDeviceListFromRegistry();
				if (this.IsLeMode)
				{
					foreach (var roLtfsDeviceInfo in roLtfsDeviceList)
					{
						roLtfsDeviceInfo.DriveLetter = "";
					}
				}
				// Two refreshes, the first without reloading registry values and the second with
				// them, and neither saves; the single SaveToRegistry below writes the result once,
				// before saved letters are applied.
				RefreshLtfsDeviceMap(false, false);
				RefreshLtfsDeviceMap(true, false);
				m_roLtfsDeviceMap.SaveToRegistry();
				m_roLtfsDeviceMap.ApplyDriveLetterAssignment(roLtfsDeviceList);
				{
					// Letters now held by devices are collected so that CleanupDefaultIcon leaves
					// them alone and examines only the other letters.
					List<string> roOccupiedDriveLetter = new List<string>();
					foreach (var kvp in m_roLtfsDeviceMap)
					{
						if (kvp.Value.IsDriveLetterAssigned)
						{
							roOccupiedDriveLetter.Add(kvp.Value.DriveLetter);
						}
					}
					this.CleanupDefaultIcon(roOccupiedDriveLetter);
				}

			}
			catch (Exception e)
			{
				// Failures are handled here and not rethrown, so Initialize returns normally with
				// whatever part of the map was built.
				HandleException(e);
			}

			this.Logger.Trace_ExitFunction();
		}

		public void Terminate(bool isShuttingdown = false)
		{
			this.Logger.Trace_EnterFunction();

			try
			{
				bool isForced = isShuttingdown;
				isForced = (true);
				List<string> roOccupiedDriveLetter = null;
				if (!isForced)
				{
					roOccupiedDriveLetter = new List<string>();
					foreach (var kvp in m_roLtfsDeviceMap)
					{
						if (kvp.Value.IsDriveLetterAssigned)
						{
							roOccupiedDriveLetter.Add(kvp.Value.DriveLetter);
						}
					}
				}
				// The list passed here is null, which makes CleanupDefaultIcon examine every
				// letter from A to Z before the map is emptied.
				this.CleanupDefaultIcon(roOccupiedDriveLetter);
				m_roLtfsDeviceMap.Clear();
			}
			catch (Exception e)
			{
				HandleException(e);
			}

			this.Logger.Trace_ExitFunction();
		}

		/// <summary>
		/// flgReadRegValSet2 reloads registry values into the current map before the comparison;
		/// flgSaveToRegistry writes the map back only when something was added or removed. Unlike
		/// Initialize, exceptions are rethrown after handling.
		/// </summary>
		public void RefreshLtfsDeviceMap(bool flgReadRegValSet2 = true, bool flgSaveToRegistry = true)
		{
			this.Logger.Trace_EnterFunction("flg={0}", flgReadRegValSet2);

			try
			{
				if (flgReadRegValSet2)
				{
					m_roLtfsDeviceMap.ReadRegValSet2();
				}

				// Changes are gathered into keep, add and remove lists and applied only after both
				// loops have finished enumerating the two maps' keys.
				CLtfsDeviceMap roNewLtfsDeviceMap = CLtfsDeviceMap.CreateLtfsDeviceMap(this.IsLeMode);

				List<CLtfsDevice> roKeepList = new List<CLtfsDevice>();
				List<CLtfsDevice> roAddList = new List<CLtfsDevice>();
				List<CLtfsDevice> roRemoveList = new List<CLtfsDevice>();
				CLtfsDevice roTmpLtfsDevice;
				CLtfsDevice roNewLtfsDevice;
				// create list of devices which was added or kept 
				foreach (string strKey in roNewLtfsDeviceMap.Keys)
				{
					roNewLtfsDevice = roNewLtfsDeviceMap[strKey];
					if (m_roLtfsDeviceMap.TryGetValue(strKey, out roTmpLtfsDevice))
					{
						// This device has been already registered in internal database.
						if (roNewLtfsDevice.IsSameDevice(roTmpLtfsDevice))
						{
							// Same device have been already registered.
							roKeepList.Add(roTmpLtfsDevice);
						}
						else
						{
							// Different device have been registered already. 
							// unregister already registered device and register new device.
							roRemoveList.Add(roTmpLtfsDevice);
							roAddList.Add(roNewLtfsDevice);
							this.Logger.LogMessage(MessageResources.LTFS60217I, strKey);
						}
					}
					else
					{
						// No device have been registered before.
						roAddList.Add(roNewLtfsDevice);
						this.Logger.LogMessage(MessageResources.LTFS60218I, strKey);
					}
				}
				// create list of devices which was removed
				foreach (string strKey in m_roLtfsDeviceMap.Keys)
				{
					roTmpLtfsDevice = m_roLtfsDeviceMap[strKey];
					if(!roNewLtfsDeviceMap.TryGetValue(strKey, out roNewLtfsDevice))
					{
						// A device missing from the fresh map but still holding a drive letter
						// stays in the map and is only logged, so its assignment is not torn down
						// here.
						if (roTmpLtfsDevice.IsDriveLetterAssigned)
						{
							// ignore registered device if it is still assigned drive a letter to.
							this.Logger.LogMessage(MessageResources.LTFS60245I, strKey, roTmpLtfsDevice.DriveLetter);
						}
						else
						{
							roRemoveList.Add(roTmpLtfsDevice);
							this.Logger.LogMessage(MessageResources.LTFS60219I, strKey);
						}
					}
				}
				// Removals run before additions because a replaced device's new entry uses the
				// same key as the old one.
				foreach (var device in roRemoveList)
				{
					this.Logger.Trace_Debug("remove:{0}", device.ToString());
					try
					{
						// Drops the device's drive letter; a failure is handled for this device
						// only, so its lock and map entry are still removed.
						device.ApplyDriveLetterAssignment("", null, null, null);
					}
					catch (Exception e)
					{
						this.HandleException(e);
					}
					// Any lock held on the address is discarded together with the device, whatever
					// its owner or count.
					m_roDeviceLockMap.DeviceRemoved(device.DottedScsiNotation);
					m_roLtfsDeviceMap.Remove(device.DottedScsiNotation);

				}
				foreach (var device in roAddList)
				{
					this.Logger.Trace_Debug("add:{0}", device.ToString());
					m_roLtfsDeviceMap.Add(device.DottedScsiNotation, device);
				}
				// Only kept devices get their media state recomputed here, by the same rule as
				// RefreshMediaState; added devices keep the state they were created with.
				foreach (var device in roKeepList)
				{
					this.Logger.Trace_Debug("keep:{0}", device.ToString());
					bool flgCheckExist = true;
					if (flgCheckExist)
					{
						// No drive letter gives UNKNOWN, and a letter with any drive state other
						// than NO_MEDIA gives LOAD; only a lettered device reporting NO_MEDIA asks
						// the device itself through RefreshMediaState.
						if (!device.IsDriveLetterAssigned)
						{
							device.MediaState = EMediaState.UNKNOWN;
						}
						else if (device.DriveState != EDriveState.NO_MEDIA)
						{
							device.MediaState = EMediaState.LOAD;
						}
						else
						{
							device.RefreshMediaState();
						}
					}
					else
					{
						device.RefreshMediaState();
					}
				}

				if (flgSaveToRegistry)
				{
					// The registry is written only when the map's membership changed; media-state
					// changes on kept devices alone do not trigger a save.
					if (0 < roAddList.Count || 0 < roRemoveList.Count)
					{
						m_roLtfsDeviceMap.SaveToRegistry();
					}
				}

			}
			catch (Exception e)
			{
				HandleException(e);
				throw e;
			}

			this.Logger.Trace_ExitFunction();
		}

		/// <summary>
		/// Recomputes the media state of every device in the map by the same three-way rule as for
		/// kept devices, optionally reloading registry values first; exceptions are rethrown after
		/// handling.
		/// </summary>
		public void RefreshMediaState(bool flagReadRegValSet2 = true)
		{
			this.Logger.Trace_EnterFunction();

			try
			{
				if (flagReadRegValSet2)
				{
					m_roLtfsDeviceMap.ReadRegValSet2();
				}
				foreach (var roLtfsDevice in m_roLtfsDeviceMap.Values)
				{
					bool flgCheckExist = true;
					if (flgCheckExist)
					{
						if (!roLtfsDevice.IsDriveLetterAssigned)
						{
							roLtfsDevice.MediaState = EMediaState.UNKNOWN;
						}
						else if (roLtfsDevice.DriveState != EDriveState.NO_MEDIA)
						{
							roLtfsDevice.MediaState = EMediaState.LOAD;
						}
						else
						{
							roLtfsDevice.RefreshMediaState();
						}
					}
					else
					{
						roLtfsDevice.RefreshMediaState();
					}
				}
			}
			catch (Exception e)
			{
				this.HandleException(e);
				throw e;
			}

			this.Logger.Trace_ExitFunction();
		}

		/// <summary>
		/// roLtfsDriveList names the letters to leave untouched, and null means none. For each
		/// other letter from A to Z with a non-empty default-icon value, the stored patterns are
		/// tried as regular expressions; on the first match, both the icon key and the label key
		/// for that letter are deleted.
		/// </summary>
		public void CleanupDefaultIcon(IList<string> roLtfsDriveList = null)
		{
			this.Logger.Trace_EnterFunction();

			// Registry.GetValue returns null when the key is absent, so the type test below skips
			// all cleanup; a missing value yields the empty-array default, which leaves the
			// pattern loop with nothing to try.
			object oValue = Microsoft.Win32.Registry.GetValue(
						LtfsMgmtLib.Properties.InternalResources.REGKEY_LTFS_Management,
						LtfsMgmtLib.Properties.InternalResources.REGVAL_DefaultIconToCleanup,
						new string[]{});

			if (oValue is String[])
			{
				string[] roLtfsDriveAlphabet = 
				{ 
					"A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" 
				};

				if (roLtfsDriveList == null)
				{
					roLtfsDriveList = new List<string>();
				}

				foreach (var strDrive in roLtfsDriveAlphabet)
				{
					// IList.IndexOf uses exact string equality, so a letter is spared only when
					// the list holds that same single uppercase letter.
					if (0 > roLtfsDriveList.IndexOf(strDrive)) // assigned by someone else
					{
						// Both key paths are format strings filled with the drive letter.
						string strIconKey = String.Format(LtfsMgmtLib.Properties.InternalResources.REGKEY_DefaultIcon, strDrive);
						string strLabelKey = String.Format(LtfsMgmtLib.Properties.InternalResources.REGKEY_DefaultLabel, strDrive);

						// read default icon value
						object oIconValue = Microsoft.Win32.Registry.GetValue(strIconKey, "", "");
						object oLabelValue = Microsoft.Win32.Registry.GetValue(strLabelKey, "", "");

						string strValueIcon = (oIconValue is String) ? (string)oIconValue : "";
						string strvalueLabel = (oLabelValue is String) ? (string)oLabelValue : "";

						// An empty or non-string icon value means there is nothing to clean for
						// this letter, and the patterns are not consulted.
						if (0 < strValueIcon.Length)
						{
							this.Logger.Trace_Debug("{0} is '{1}'", strIconKey, strValueIcon);
							this.Logger.Trace_Debug("{0} is '{1}'", strLabelKey, strvalueLabel);

							foreach (string strPattern in (string[])oValue)
							{
								try
								{
									// Each pattern is compiled on its own; an invalid pattern or a
									// failed delete is handled inside this try, so the next
									// pattern is still tried.
									System.Text.RegularExpressions.Regex roRegEx = new System.Text.RegularExpressions.Regex(strPattern);
									if (roRegEx.IsMatch(strValueIcon))
									{
										// DeleteSubKeyTree works from an opened parent key, so the
										// full key path is split at its last backslash into the
										// parent path and the subkey name.
										var nPosLastBackslash = strIconKey.LastIndexOf('\\');
										var strParentKey = strIconKey.Substring(0, nPosLastBackslash);
										var strSubKeyName = strIconKey.Substring(nPosLastBackslash + 1);
										// remove icon key
										using (var regKey = CMisc.OpenRegistryKey(strParentKey, true))
										{
											regKey.DeleteSubKeyTree(strSubKeyName);
										}

										// remove label key
										nPosLastBackslash = strLabelKey.LastIndexOf('\\');
										strParentKey = strLabelKey.Substring(0, nPosLastBackslash);
										strSubKeyName = strLabelKey.Substring(nPosLastBackslash + 1);
										using (var regKey = CMisc.OpenRegistryKey(strParentKey, true))
										{
											regKey.DeleteSubKeyTree(strSubKeyName);
										}

										// One match is enough; the remaining patterns are not
										// tried for this letter.
										break;
									}
								}
								catch (Exception e)
								{
									this.HandleException(e);
								}
							}
						}
					}
				}
			}
			this.Logger.Trace_ExitFunction();
		}

		#region LockManagement

		/// <summary>
		/// Lock record for one address: the owning requester and how many times that owner has
		/// taken the lock. DecrementLockCount never goes below zero.
		/// </summary>
		private class CLockInfo
		{
			public CLockInfo() { }
			public CLockInfo(CRequesterID roLockOwner) { LockOwner = roLockOwner; }
			public CRequesterID LockOwner { get; set; }
			private int m_nLockCount;
			public int LockCount { get {return m_nLockCount;} }
			public int IncrementLockCount() { return (m_nLockCount += 1); }
			public int DecrementLockCount() { if (0 > (m_nLockCount -= 1)) { m_nLockCount = 0; } return m_nLockCount; }
			public int ClearLockCount() { m_nLockCount = 0; return m_nLockCount; }
		};

		/// <summary>
		/// Maps dotted SCSI addresses to lock records. Every read or change of the dictionary
		/// happens inside lock(this), and because Monitor locks are reentrant, the list form of
		/// TryLock can call the single-address form while already holding it.
		/// </summary>
		public class CDeviceLockMap : CBase
		{
			public CDeviceLockMap()
			{
				this.Logger = new CMgmtServerLogger();
			}
			private Dictionary<string, CLockInfo> m_roLockedDriveMap = new Dictionary<string, CLockInfo>();


			// lock specific range of device
			public bool TryLock(IEnumerable<string> roDottedScsiNotationList, CRequesterID roRequesterID, out CRequesterID roLockOwner)
			{
				this.Logger.Trace_EnterFunction("reqid={0}", roRequesterID.ToString());
				this.Logger.Trace_Debug("dev={{{0}}}", String.Join(",", roDottedScsiNotationList));

				// Locks whose owning process has ended are dropped first, so they cannot block
				// this request.
				CheckLockOwner();

				// All or nothing: the first pass only checks that no listed address is held by
				// another requester, and the second pass takes or re-enters each lock. An address
				// listed twice has its count raised twice. On refusal, roLockOwner names the
				// blocking owner and nothing is locked. The sequence is enumerated three times
				// (log, check, lock), so it must yield the same items each time.
				bool isLockablePath = true;
				roLockOwner = roRequesterID;

				lock(this) // LOCK
				{
					foreach (string strDottedScsiNotation in roDottedScsiNotationList)
					{
						CLockInfo roLockInfo;
						if (m_roLockedDriveMap.TryGetValue(strDottedScsiNotation, out roLockInfo))
						{
							if (!roLockInfo.LockOwner.Equals(roRequesterID))
							{
								// already stored and locked by others
								roLockOwner = roLockInfo.LockOwner;
								isLockablePath = false;
								break;
							}
						}
					}
					if (isLockablePath)
					{
						foreach (string strDottedScsiNotation in roDottedScsiNotationList)
						{
							TryLock(strDottedScsiNotation, roRequesterID, out roLockOwner);
						}
					}
				} // END of LOCK

				this.Logger.Trace_Debug("owner={0}", roLockOwner.ToString());
				this.Logger.Trace_ExitFunction("isfree={0}", isLockablePath);
				return isLockablePath;
			}

			// lock specific device
			public bool TryLock(string strDottedScsiNotation, CRequesterID roRequesterID, out CRequesterID roLockOwner)
			{
				this.Logger.Trace_EnterFunction("reqid={0},dev={1}", roRequesterID.ToString(), strDottedScsiNotation);

				CheckLockOwner();

				// A free address gets a new record with count 1, and the same owner locking again
				// raises the count; for example, two TryLock calls need two ReleaseLock calls. For
				// another owner, the result is false and roLockOwner names that owner.
				bool isLockGranted = false;
				lock (this) // LOCK
				{
					CLockInfo roLockInfo;
					if (m_roLockedDriveMap.TryGetValue(strDottedScsiNotation, out roLockInfo))
					{
						if (roLockInfo.LockOwner.Equals(roRequesterID))
						{
							// already locked by myself
							roLockInfo.IncrementLockCount();
							roLockOwner = roRequesterID;
							isLockGranted = true;
						}
						else
						{
							// already locked by others.
							roLockOwner = roLockInfo.LockOwner;
						}
					}
					else
					{
						// no lock has been granted. lock me.
						roLockInfo = new CLockInfo(roRequesterID);
						roLockInfo.IncrementLockCount();
						m_roLockedDriveMap.Add(strDottedScsiNotation, roLockInfo);
						roLockOwner = roRequesterID;
						isLockGranted = true;
					}
					if (isLockGranted)
					{
						this.Logger.LogMessage(MessageResources.LTFS60214I, strDottedScsiNotation, roLockInfo.LockOwner, roLockInfo.LockCount);
					}
				} // END of LOCK

				this.Logger.Trace_Debug("owner={0}", roLockOwner.ToString());
				this.Logger.Trace_ExitFunction("islockec={0}", isLockGranted);
				return isLockGranted;
			}

			// release lock on specific range of device
			public void ReleaseLock(IEnumerable<string> roDottedScsiNotationList, CRequesterID roRequesterID)
			{
				this.Logger.Trace_EnterFunction("reqid={0}", roRequesterID.ToString());
				this.Logger.Trace_Debug("dev={{{0}}}", String.Join(",", roDottedScsiNotationList));

				bool isLockReleased = false;
				lock (this) // LOCK
				{
					foreach (string strDottedScsiNotation in roDottedScsiNotationList)
					{
						CLockInfo roLockInfo;
						if (m_roLockedDriveMap.TryGetValue(strDottedScsiNotation, out roLockInfo) && roLockInfo.LockOwner.Equals(roRequesterID))
						{
							// Each release lowers the count by one, and the entry disappears when
							// it reaches zero; addresses not held by this requester are skipped
							// without notice.
							if (0 >= roLockInfo.DecrementLockCount())
							{
								m_roLockedDriveMap.Remove(strDottedScsiNotation);
							}
							this.Logger.LogMessage(MessageResources.LTFS60215I, strDottedScsiNotation, roLockInfo.LockOwner, roLockInfo.LockCount);
							isLockReleased = true;
						}
					}
				}

				this.Logger.Trace_ExitFunction("isreleased={0}", isLockReleased);
			}

			// release lock of specific device
			public void ReleaseLock(string strDottedScsiNotation, CRequesterID roRequesterID, bool flgIgnoreLockCount = false)
			{
				this.Logger.Trace_EnterFunction("reqid={0},dev={1}", roRequesterID.ToString(), strDottedScsiNotation);

				bool isLockReleased = false;
				lock (this) // LOCK
				{
					CLockInfo roLockInfo;
					if (m_roLockedDriveMap.TryGetValue(strDottedScsiNotation, out roLockInfo))
					{
						if (roLockInfo.LockOwner.Equals(roRequesterID))
						{
							// With a count of 3, the default lowers it to 2 and keeps the lock,
							// while flgIgnoreLockCount clears it to 0 and removes the entry.
							int nLockCount = flgIgnoreLockCount ? roLockInfo.ClearLockCount() : roLockInfo.DecrementLockCount();
							if (0 >= nLockCount)
							{
								m_roLockedDriveMap.Remove(strDottedScsiNotation);
							}
							this.Logger.LogMessage(MessageResources.LTFS60215I, strDottedScsiNotation, roLockInfo.LockOwner, nLockCount);
							isLockReleased = true;
						}
					}
				}
				this.Logger.Trace_ExitFunction("isreleased={0}", isLockReleased);
			}

			public void DeviceRemoved(string strDottedScsiNotation)
			{
				this.Logger.Trace_EnterFunction("dev={0}", strDottedScsiNotation);

				lock (this) // LOCK
				{
					// Drops the lock on the address whatever its owner or count.
					if (m_roLockedDriveMap.ContainsKey(strDottedScsiNotation))
					{
						m_roLockedDriveMap.Remove(strDottedScsiNotation);
						this.Logger.LogMessage(MessageResources.LTFS60216I, strDottedScsiNotation);
					}
				}

				this.Logger.Trace_ExitFunction();
			}

			public void CheckLockOwner()
			{
				this.Logger.Trace_EnterFunction();

				lock (this) { // LOCK
					List<string> removeRequest = new List<string>();

					foreach (var kvp in m_roLockedDriveMap)
					{
						try
						{
							// GetProcessById throws when no process has that ID, which is taken to
							// mean the owner has exited; the lock is then dropped regardless of
							// its count.
							int nPID = kvp.Value.LockOwner.ProcessID;
							System.Diagnostics.Process.GetProcessById(nPID);
						}
						catch (Exception)
						{
							removeRequest.Add(kvp.Key);
							this.Logger.LogMessage(MessageResources.LTFS60203W, kvp.Key, kvp.Value.LockOwner);
						}
					}
					// Entries are removed after the loop because a Dictionary cannot be changed
					// while it is being enumerated.
					foreach (var strDottedScsiNotation in removeRequest)
					{
						m_roLockedDriveMap.Remove(strDottedScsiNotation);
					}
				} // END of LOCK
				this.Logger.Trace_ExitFunction();
			}
		}

		#endregion
	}
}
