using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Properties;

using LtfsMgmtLib.Requests;
using LtfsMgmtLib.Requests.LE;
using LtfsMgmtLib.Requester;


using LtfsMgmtLib.Exceptions;
using LtfsMgmtRes.Properties;

namespace LtfsApi10 {
	using System.Runtime.InteropServices;

	/// <summary>
	/// CLtfsObject.
	/// </summary>
	[Guid("D22F1577-4EDC-4349-AC11-0D0C45D5A822")]
	[ClassInterface(ClassInterfaceType.None), ProgId("LtfsApi10.LtfsObject")]
	public class CLtfsObject : ILtfsObject, LtfsMgmtLib.Base.IBase, LtfsMgmtLib.Base.ILogging {
		/// <summary>
		/// Enum allsome constants represent supported method in this class.
		/// </summary>
		internal enum EMethodCode {
			None = 0,
			Initialize,
			Assign,
			CancelRollback,
			Check,
			Eject,
			Format,
			Unformat,
			Load,
			PrepareRollback,
			PerformRollback,
			Unassign,
			Terminate,
			LeDrives,
			LeMount,
			LeUnmount,
			MAX_METHOD_CODE
		}

		public event DProgressEventHandler ProgressEventListner;

		/// <summary>
		/// Returns the message code of the last exception, or 0.
		/// </summary> 
		public int LastError {
			get {
				if (!object.ReferenceEquals(m_roLastException, null))
					return GetLtfsMsgCode(m_roLastException);
				else
					return 0;
			}
		}

		/// <summary>
		///  Returns the drive list.
		/// </summary> 
		public object[] Drives {
			get {
				object[] aoDrives = null;
				try {
					IList<CLtfsDeviceInfo> roDevInfList = GetDeviceList();
					aoDrives = new object[roDevInfList.Count];
					for (int i = 0; i < roDevInfList.Count; i++) {
						aoDrives[i] = new CLtfsDrive(this, roDevInfList[i]);
					}
				}
				catch (Exception exc) {
					HandleException(exc);
					aoDrives = null;
				}

				return aoDrives;
			}
		}

		/// <summary>
		/// Returns the rollback point list.
		/// </summary> 
		public object[] RollbackPoints {
			get {
				object[] aoRollbackPoints = null;
				try {
					aoRollbackPoints = new object[m_roRollbackPointList.Count];
					for (int i = 0; i < m_roRollbackPointList.Count; i++) {
						aoRollbackPoints[i] = m_roRollbackPointList[i];
					}
				}
				catch (Exception exc) {
					HandleException(exc);
					aoRollbackPoints = null;
				}

				return aoRollbackPoints;
			}
		}

		public ILtfsOperationResult OperationResult {
			get {
				return m_roOperationResult;
			}
		}

		/// <summary>
		/// Gets or Sets a ILogger object.
		/// </summary>
		public virtual LtfsMgmtLib.Base.ILogger Logger {
			get {
				if (object.ReferenceEquals(m_roLogger, null)) {
					m_roLogger = new CLtfsObjectLogger();
				}
				return m_roLogger;
			}
			set {
				m_roLogger = value;
			}
		}

		//-----------------------------------
		// for LTFSConfigurator2

		public object[] LeDevList {
			get {
				object[] aoDrives = null;
				try {
					IList<CLtfsDeviceInfo> roDevInfList = GetDeviceList();
					aoDrives = new object[roDevInfList.Count];
					for (int i = 0; i < roDevInfList.Count; i++) {
						aoDrives[i] = new CLtfsDrive(this, roDevInfList[i]);
					}
				}
				catch (Exception exc) {
					HandleException(exc);
					aoDrives = null;
				}

				return aoDrives;
			}
		}

	//_______________________________________________________________________________
	#region /* Consts, Variables, Constructor */
		protected CLtfsOperationResult m_roOperationResult = new CLtfsOperationResult();

		// Device names which state is pending rollback.
		protected List<string> m_roRollbackPendingDrives = new List<string>();
		protected List<CLtfsRollbackPoint> m_roRollbackPointList = null;
		protected Dictionary<string, List<CLtfsRollbackPoint>> m_roRollbackPointLists = new Dictionary<string, List<CLtfsRollbackPoint>>();		// each drive's prepared points
		protected bool m_isLeMode = CMisc.IsLeMode();

		protected ILogger m_roLogger = null;
		private CMgmtRequester m_roRequester = null;
		protected Exception m_roLastException = null;


		public CLtfsObject() {
		}

		protected static Dictionary<string, object> sm_roDefRegValMap = new Dictionary<string,object>() {
{InternalResources.REGVAL_RequesterReceiveTimeout, new TimeSpan(20, 0,0,0)}
		};

	#endregion /* Consts, Variables, Constructor */



	//_______________________________________________________________________________
	#region /* Private and Protected functions. */
		static internal IList<EMethodCode> GetAvailableMethods(EDriveState eState) {
			List<EMethodCode> roMethList;
			switch (eState) {
				case LtfsMgmtLib.Base.EDriveState.NO_LTFS_MEDIA:		//// VOLUME_UNKNOWN
				case LtfsMgmtLib.Base.EDriveState.RESET:	//// VOLUME_UNKNOWN
					roMethList = new List<EMethodCode>() { EMethodCode.Assign, EMethodCode.Unassign };
					break;
				case LtfsMgmtLib.Base.EDriveState.NO_MEDIA:	// VOLUME_REMOUNT
					roMethList = new List<EMethodCode>() { EMethodCode.Assign, EMethodCode.Load, EMethodCode.Unassign };
					break;
				case LtfsMgmtLib.Base.EDriveState.MEDIA_LOADING:	// VOLUME_UNMOUNTED
					roMethList = new List<EMethodCode>() { EMethodCode.Eject };
					break;
				case LtfsMgmtLib.Base.EDriveState.LTFS_MEDIA:
				case LtfsMgmtLib.Base.EDriveState.LTFS_INCONSISTENT:
					roMethList = new List<EMethodCode>() { EMethodCode.Check, EMethodCode.Eject, EMethodCode.Format, EMethodCode.Unformat, EMethodCode.PrepareRollback };
					break;
				case LtfsMgmtLib.Base.EDriveState.LTFS_READ_ONLY:	// reason:cart-disabled
				case LtfsMgmtLib.Base.EDriveState.LTFS_WRITE_PROTECTED:	// reason:mounted
					roMethList = new List<EMethodCode>() { EMethodCode.Eject };
					break;
				case LtfsMgmtLib.Base.EDriveState.LTFS_UNFORMATTED:	// reason:format or unformat in progress
					roMethList = new List<EMethodCode>() { EMethodCode.Eject, EMethodCode.Format, EMethodCode.Unformat };
					break;
				case LtfsMgmtLib.Base.EDriveState.UNKNOWN:	// reason:Drive Letter not assigned
				case LtfsMgmtLib.Base.EDriveState.MEDIA_EJECTING:		// reason:DRIVE not found
				default:
					roMethList = new List<EMethodCode>();
					break;
			}

			return roMethList;
		}

		/// <summary>
		/// Returns true if the method is available, otherwise returns false.
		/// </summary>
		/// <param name="eMethod">method code.</param>
		/// <param name="roDevInf">current device inf status.</param>
		/// <param name="flgThrowIfNotAvaialble">if true then throw exception if the method is not available, if false return true or false.</param>
		/// <returns></returns>
		internal bool IsMethodAvailable(EMethodCode eMethod, CLtfsDeviceInfo roDevInf, bool flgThrowIfNotAvaialble = true) {
			Logger.Trace_EnterFunction("method={0},DL={1},flg={2}", eMethod.ToString(), roDevInf.DriveLetter, flgThrowIfNotAvaialble);
			bool flgAvail = false;
			bool flgInRollbackPendingDriveList = m_roRollbackPendingDrives.Contains(roDevInf.DriveLetter);
			Logger.Trace_Debug("rollback_pending={0}", flgInRollbackPendingDriveList);
			switch (eMethod) {
				case EMethodCode.LeDrives:
				case EMethodCode.LeMount:
				case EMethodCode.LeUnmount:
					flgAvail = true;
					break;
				case EMethodCode.Initialize:
				case EMethodCode.Terminate:
					flgAvail = true;
					break;
				case EMethodCode.CancelRollback:
				case EMethodCode.PerformRollback:
					flgAvail = flgInRollbackPendingDriveList;
					break;
				default:
					IList<EMethodCode> roAvailableMethods = GetAvailableMethods(roDevInf.DriveState);
					flgAvail = (!flgInRollbackPendingDriveList) && (roAvailableMethods.Contains(eMethod));
					break;
			}

			if (flgThrowIfNotAvaialble && !flgAvail) {
				throw CInvalidMediumStatusException.Create(roDevInf, eMethod.ToString());
			}

			Logger.Trace_ExitFunction("isAvailable={0}", flgAvail);
			return flgAvail;
		}

		/// <summary>
		/// Stores the exception as the last exception and handles it.
		/// </summary>
		/// <param name="roExc">Exception.</param>
		/// <param name="nSkipStackFrame">0:This function, 1:Caller function, 2: Next caller, ...</param>
		public virtual void HandleException(Exception roExc, int nSkipStackFrame=0) {
			m_roLastException = roExc;
			CBase.HandleException(Logger, roExc, nSkipStackFrame+1);
		}

		/// <summary>
		/// Parse strMsg. if strMsg format is E%d%c, returns num and sets alphabet to strSuffix, otherwise returns -1 and set to strSuffix
		/// </summary>
		/// <remarks>
		/// At the first, returns "\s*", next,  "[A-Za-z_]+", next, "[0-9]{1,10}", next, [A-Za-z]" and ignore rest
		/// </remarks>
		/// <param name="strMsg">[In] message string that includes ltfs message code.</param>
		/// <param name="strPrefix">[Out] prefix</param>
		/// <param name="strSuffix">[Out] suffix</param>
		/// <returns>return ltfs message code.</returns>
		internal static int ParseMsgCode(string strMsg, out string strPrefix, out string strSuffix) {
			strPrefix = "";
			strSuffix = "";
			int nCode;
			Regex rxLeadsCode = new Regex(@"^\s*(?<prefix>[A-Z_]+)(?<num>\d{1,10})(?<suffix>[A-Z])", RegexOptions.IgnoreCase);
			Match roMatch = rxLeadsCode.Match(strMsg);
			if (roMatch.Success) {
				GroupCollection roGroup = roMatch.Groups;
				nCode = Convert.ToInt32(roGroup["num"].Value, 10);
				strPrefix = roGroup["prefix"].Value;
				strSuffix = roGroup["suffix"].Value;
			}
			else {
				nCode = -1;
				strPrefix = "";
				strSuffix = "";
			}

			return nCode;
		}

		/// <summary>
		/// Gets ltfs message code from LTFSxxxx message string. If strMsg do not contains ltfs code, then returns LTFS60241E code .
		/// </summary>
		/// <param name="strMsg">[In] message string that includes ltfs message code.</param>
		/// <param name="strSuffix">[Out] suffix</param>
		/// <returns></returns>
		internal static int GetLtfsMsgCode(string strMsg, out string strSuffix) {
			string strPrefix;
			int nCode = ParseMsgCode(strMsg, out strPrefix, out strSuffix);
			if (!strPrefix.Equals("LTFS", StringComparison.CurrentCultureIgnoreCase))
				nCode = ParseMsgCode(MessageResources.LTFS60241E, out strPrefix, out strSuffix);
			return nCode;
		}
		internal static int GetLtfsMsgCode(string strMsg) {
			string strSuffix;
			return GetLtfsMsgCode(strMsg, out strSuffix);
		}

		/// <summary>
		/// Gets ltfs message code from exception object. 
		/// </summary>
		/// <returns></returns>
		internal static int GetLtfsMsgCode(Exception roExc) {
			return GetLtfsMsgCode(roExc.Message);
		}

		/// <summary>
		/// Gets ltfs exit code from lexception. if exception do not have message code, then returns 1.
		/// </summary>
		/// <param name="roExc"></param>
		/// <returns></returns>
		internal static int GetLtfsExitCode(Exception roExc) {
			int nMsgCode = GetLtfsMsgCode(roExc);
			int nExitCode = (0 <= nMsgCode ? nMsgCode : 1);
			return nExitCode;
		}
		
		internal CMgmtRequest SendMgmtRequest(CMgmtRequest roReqToSend) {
			Logger.Trace_EnterFunction("req={0}", roReqToSend.ToString());
			CMgmtRequest roFetchedRequest = null;

			{
				CMgmtAsyncResult roMgmtAsyncResult = (CMgmtAsyncResult)m_roRequester.PostRequest(roReqToSend, null, null, true);
				CMgmtRequest.EProgress eProgress;
				do {
					try {
						Dictionary<string, object> roSpec = CMisc.GetRegistryValues(sm_roDefRegValMap, InternalResources.REGKEY_LTFS_Management);
						TimeSpan roTimeout = (TimeSpan)roSpec[InternalResources.REGVAL_RequesterReceiveTimeout];

						Logger.Trace_Debug("Waiting for AsyncResult, timeout={0}", roTimeout.ToString());
						bool flgTimedout = !roMgmtAsyncResult.AsyncWaitHandle.WaitOne(roTimeout);
						Logger.Trace_Debug("Received AsyncResult");
						if (flgTimedout)
							throw new CMgmtException(LtfsMgmtRes.Properties.MessageResources.LTFS60227E);
						roMgmtAsyncResult.RequestState.RequestResult.ThrowIfError();			// * throw exc. if request was aborted.

						eProgress = roMgmtAsyncResult.RequestState.RequestResult.Progress;
						Logger.Trace_Debug("progress={0}", eProgress.ToString());
						if (! object.ReferenceEquals(ProgressEventListner, null)) {
							ProgressEventListner(this, new CProgressEventArgs(roMgmtAsyncResult.RequestState.RequestResult));
						}
					}
					finally {
						bool flgResult = roMgmtAsyncResult.SetProcessed();
						Logger.Trace_Debug("Returned from SetProcessed() rc={0}", flgResult);
					}
				} while (eProgress != CMgmtRequest.EProgress.DONE);

				roFetchedRequest = roMgmtAsyncResult.RequestState.RequestResult;
			}
			Logger.Trace_ExitFunction("reqResut={0}", object.ReferenceEquals(roFetchedRequest, null) ? "null" : roFetchedRequest.ToString());
			return roFetchedRequest;
		}

		internal IList<CLtfsDeviceInfo> GetDeviceList() {
			Logger.Trace_EnterFunction();
			CMgmtRequest roReq;
			IList<CLtfsDeviceInfo> roReturnDevInfoList;
			if (m_isLeMode) {
				roReq = new CLeGetDeviceListRequest();
				CLeGetDeviceListRequest roGetDevReq = (CLeGetDeviceListRequest)SendMgmtRequest(roReq);
				roReturnDevInfoList = roGetDevReq.DeviceList;
			}
			else {
				roReq = new CGetDeviceListRequest();
				CGetDeviceListRequest roGetDevReq = (CGetDeviceListRequest)SendMgmtRequest(roReq);
				roReturnDevInfoList = roGetDevReq.DeviceList;
			}
			Logger.Trace_ExitFunction();
			return roReturnDevInfoList;
		}

		internal CLtfsDeviceInfo GetDeviceInfoByDriveLetter(string strDriveLetter, bool flgThrowIfNotFound = true) {
			Logger.Trace_EnterFunction("DL={0},flg={1}", strDriveLetter, flgThrowIfNotFound);
			IList<CLtfsDeviceInfo> roDevList = GetDeviceList();													// may be throw exception
			CLtfsDeviceInfo roRetDevInf = null;

			foreach (CLtfsDeviceInfo roDevInf in roDevList) {
				if (roDevInf.DriveLetter.Equals(strDriveLetter)) {
					roRetDevInf = roDevInf;
					break;
				}
			}
			if (object.ReferenceEquals(roRetDevInf, null)) {
				Logger.Trace_Debug("devinf not found");
				if (flgThrowIfNotFound)
					throw new CConfigurationException(string.Format(MessageResources.LTFS60232E, strDriveLetter));					// may be throw exception
			}
			Logger.Trace_ExitFunction();
			return roRetDevInf;
		}

		internal CLtfsDeviceInfo GetDeviceInfoByDriveAddress(string strDriveAddress, bool flgThrowIfNotFound = true) {
			Logger.Trace_EnterFunction("DA={0},flg={1}", strDriveAddress, flgThrowIfNotFound);
			IList<CLtfsDeviceInfo> roDevList = GetDeviceList();													// may be throw exception
			CLtfsDeviceInfo roRetDevInf = null;

			foreach (CLtfsDeviceInfo roDevInf in roDevList) {
				if (roDevInf.DottedScsiNotation.Equals(strDriveAddress)) {
					roRetDevInf = roDevInf;
					break;
				}
			}
			if (object.ReferenceEquals(roRetDevInf, null)) {
				Logger.Trace_Debug("devinf not found");
				if (flgThrowIfNotFound) {
					string strMsg = m_isLeMode ? string.Format(MessageResources.LTFS60242E, strDriveAddress) : string.Format(MessageResources.LTFS60239E, strDriveAddress);
					throw new CConfigurationException(strMsg);					// may be throw exception
				}
			}
			Logger.Trace_ExitFunction();
			return roRetDevInf;
		}


	#endregion /* Private and Protected functions. */



	//_______________________________________________________________________________
	#region /* Public methods. For COM client programs. */
		/// <summary>
		/// Assigns the drive letter to the device at the drive address.
		/// </summary>
		public int Assign(string strDriveLetter, string strDriveAddress) {
			Logger.Trace_EnterFunction("DL={0},DA={1}", strDriveLetter, strDriveAddress);
			int nRc = 0;

			try {
				CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveAddress(strDriveAddress, flgThrowIfNotFound: true);				// may throw exception
				this.IsMethodAvailable(EMethodCode.Assign, roDevInf, flgThrowIfNotAvaialble:true);			// may throw exception
				roDevInf.DriveLetter = strDriveLetter;
				CLtfsDeviceInfo[] aDevInfArray = new CLtfsDeviceInfo[] { roDevInf };
				CConfigureRequest roReq = new CConfigureRequest(aDevInfArray);

				SendMgmtRequest(roReq);			// may throw exception

				m_roOperationResult.Set(EMethodCode.Assign, "", null, null);
			}
			catch (Exception exc) {
				HandleException(exc);
				nRc = GetLtfsExitCode(exc);
			}
			Logger.Trace_ExitFunction("rc={0}", nRc);
			return nRc;
		}

		/// <summary>
		/// Performs cancel rollback operation to the medium in the devrice that returns 0 or positive value as a return code, otherwise returns negative value. 
		/// strDriveLetter is [A-Z](uppercase only).
		/// </summary>
		/// <returns></returns>
		public int CancelRollback(string strDriveLetter) {
			Logger.Trace_EnterFunction("DL={0}", strDriveLetter);
			int nRc = 0;

			try {
				CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter, flgThrowIfNotFound: true);		// may throw exception
				IsMethodAvailable(EMethodCode.CancelRollback, roDevInf, flgThrowIfNotAvaialble: true);					// may throw exception
				CCancelRollbackRequest roReq = new CCancelRollbackRequest();
				roReq.DriveLetter = strDriveLetter;

				CCancelRollbackRequest roFetchedReq = (CCancelRollbackRequest)SendMgmtRequest(roReq);			// may throw exception
				m_roRollbackPendingDrives.Remove(strDriveLetter);
				m_roOperationResult.Set(EMethodCode.CancelRollback, "", null, null);
			}
			catch (Exception exc) {
				HandleException(exc);
				nRc = GetLtfsExitCode(exc);
			}
			Logger.Trace_ExitFunction("rc={0}", nRc);
			return nRc;
		}

		/// <summary>
		/// Performs perform execute ltfs check operation to the medium in the devrice that returns 0 or positive value as a return code, otherwise returns negative value. 
		/// strDriveLetter is [A-Z](uppercase only).
		/// </summary>
		/// <returns></returns>
		public int Check(string strDriveLetter) {
			Logger.Trace_EnterFunction("DL={0}", strDriveLetter);
			int nRc = 0;

			try {
				CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter, flgThrowIfNotFound: true);
				IsMethodAvailable(EMethodCode.Check, roDevInf, flgThrowIfNotAvaialble: true);					// may throw exception
				CCheckRequest roReq = new CCheckRequest();
				roReq.DriveLetter = strDriveLetter;

				CCheckRequest roFetchedReq = (CCheckRequest)SendMgmtRequest(roReq);			// may throw exception
				m_roOperationResult.Set(EMethodCode.Check, roFetchedReq.CheckStatus.ToString(), roFetchedReq.ResultList, roFetchedReq.CheckTimeStamp);
			}
			catch (Exception exc) {
				HandleException(exc);
				nRc = GetLtfsExitCode(exc);
			}
			Logger.Trace_ExitFunction("rc={0}", nRc);
			return nRc;
		}
		
		/// <summary>
		/// Performs perform execute ltfs eject operation to the medium in the devrice that returns 0 or positive value as a return code, otherwise returns negative value. 
		/// strDriveLetter is [A-Z](uppercase only).
		/// </summary>
		/// <returns></returns>
		public int Eject(string strDriveLetter) {
			Logger.Trace_EnterFunction("DL={0}", strDriveLetter);
			int nRc = 0;

			try {
				CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter, flgThrowIfNotFound:true);
				IsMethodAvailable(EMethodCode.Eject, roDevInf, flgThrowIfNotAvaialble:true);					// may throw exception
				CEjectRequest roReq = new CEjectRequest();
				roReq.DriveLetter = strDriveLetter;

				SendMgmtRequest(roReq);			// may throw exception
				m_roOperationResult.Set(EMethodCode.Eject, "", null, null);
			}
			catch (Exception exc) {
				HandleException(exc);
				nRc = GetLtfsExitCode(exc);
			}
			Logger.Trace_ExitFunction("rc={0}", nRc);
			return nRc;
		}

		/// <summary>
		/// Performs perform execute ltfs format operation to the medium in the devrice that returns 0 or positive value as a return code, otherwise returns negative value. 
		/// strDriveLetter is [A-Z](uppercase only).
		/// </summary>
		/// <param name="roOpt">form options.</param>
		/// <returns></returns>
		public int Format(string strDriveLetter, object roOpt) {
			Logger.Trace_EnterFunction("DL={0},opt={1}", strDriveLetter, roOpt.ToString());
			int nRc = 0;

			try {
				ILtfsFormatOption roApiFormatOpt = (ILtfsFormatOption)roOpt;
				CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter, flgThrowIfNotFound:true);
				IsMethodAvailable(EMethodCode.Format, roDevInf, flgThrowIfNotAvaialble:true);					// may throw exception
				CFormatOptions roFormatOpt = CLtfsFormatOption.ToInternalOption(roApiFormatOpt);		// may throw exception
				if (!roFormatOpt.IsValid) {
					throw CCmdSyntaxException.Create( ECmdLineMsgCode.SYNTAX_FORMAT_PARAMS_INVALID );
				}

				CFormatRequest roReq = new CFormatRequest();
				roReq.DriveLetter = strDriveLetter;
				roReq.FormatOptions = roFormatOpt;
				CFormatRequest roFinishedReq = (CFormatRequest)SendMgmtRequest(roReq);			// may throw exception
				m_roOperationResult.Set(EMethodCode.Format, "", roFinishedReq.ResultList, null);
			}
			catch (Exception exc) {
				HandleException(exc);
				nRc = GetLtfsExitCode(exc);
			}
			Logger.Trace_ExitFunction("rc={0}", nRc);
			return nRc;
		}

		/// <summary>
		/// Performs perform execute ltfs unformat operation to the medium in the devrice that returns 0 or positive value as a return code, otherwise returns negative value. 
		/// strDriveLetter is [A-Z](uppercase only).
		/// </summary>
		/// <param name="roOpt">form options.</param>
		/// <returns></returns>
		public int Unformat(string strDriveLetter, object roOpt) {
			Logger.Trace_EnterFunction("DL={0},opt={1}", strDriveLetter, roOpt.ToString());
			int nRc = 0;

			try {
				ILtfsUnformatOption roApiUnformatOpt = (ILtfsUnformatOption)roOpt;
				CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter, flgThrowIfNotFound:true);
				IsMethodAvailable(EMethodCode.Unformat, roDevInf, flgThrowIfNotAvaialble:true);					// may throw exception
				CUnformatOptions roUnformatOpt = CLtfsUnformatOption.ToInternalOption( roApiUnformatOpt );		// may throw exception

				CUnformatRequest roReq = new CUnformatRequest();
				roReq.DriveLetter = strDriveLetter;
				roReq.UnformatOptions = roUnformatOpt;
				CUnformatRequest roFinishedReq = (CUnformatRequest)SendMgmtRequest(roReq);			// may throw exception
				m_roOperationResult.Set(EMethodCode.Unformat, "", roFinishedReq.ResultList, null);
			}
			catch (Exception exc) {
				HandleException(exc);
				nRc = GetLtfsExitCode(exc);
			}
			Logger.Trace_ExitFunction("rc={0}", nRc);
			return nRc;
		}

		/// <summary>
		/// Performs perform execute ltfs load operation to the medium in the devrice that returns 0 or positive value as a return code, otherwise returns negative value. 
		/// strDriveLetter is [A-Z](uppercase only).
		/// </summary>
		/// <returns></returns>
		public int Load(string strDriveLetter) {
			Logger.Trace_EnterFunction("DL={0}", strDriveLetter);
			int nRc = 0;

			try {
				CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter, flgThrowIfNotFound: true);
				IsMethodAvailable(EMethodCode.Load, roDevInf, flgThrowIfNotAvaialble: true);					// may throw exception
				CLoadRequest roReq = new CLoadRequest();
				roReq.DriveLetter = strDriveLetter;

				SendMgmtRequest(roReq);			// may throw exception
				m_roOperationResult.Set(EMethodCode.Load, "", null, null);
			}
			catch (Exception exc) {
				HandleException(exc);
				nRc = GetLtfsExitCode(exc);
			}
			Logger.Trace_ExitFunction("rc={0}", nRc);
			return nRc;
		}

		/// <summary>
		/// Performs perform execute ltfs perform-rollback operation to the medium in the devrice that returns 0 or positive value as a return code, otherwise returns negative value. 
		/// strDriveLetter is [A-Z](uppercase only).
		/// </summary>
		/// <returns></returns>
		public int PerformRollback(string strDriveLetter, int nGeneration, bool flgEraseRecentGenerations) {
			Logger.Trace_EnterFunction("DL={0},gen={1},flg={2}", strDriveLetter, nGeneration, flgEraseRecentGenerations);
			int nRc = 0;

			try {
				CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter, flgThrowIfNotFound: true);
				IsMethodAvailable(EMethodCode.PerformRollback, roDevInf, flgThrowIfNotAvaialble: true);					// may throw exception

				List<CLtfsRollbackPoint> roPointList;
				if (!m_roRollbackPointLists.TryGetValue(strDriveLetter, out roPointList)) {
					throw new CMgmtException(string.Format(MessageResources.LTFS60202E, EMethodCode.PerformRollback.ToString()));
				}

				CLtfsRollbackPoint roRollbackPoint = null;
				for (int i = 0; i < roPointList.Count; i++) {
					CLtfsRollbackPoint roTmpRollback = roPointList[i];
					if (roTmpRollback.Generation == nGeneration) {
						roRollbackPoint = roTmpRollback;
						break;
					}
				}
				if (object.ReferenceEquals(roRollbackPoint, null)) {
					throw new CMgmtException(string.Format(MessageResources.LTFS60202E, EMethodCode.PerformRollback.ToString()));
				}

				CPerformRollbackRequest roReq = new CPerformRollbackRequest();
				roReq.DriveLetter = strDriveLetter;
				roReq.Generation = nGeneration;
				roReq.EraseRecentGenerations = flgEraseRecentGenerations;

				CPerformRollbackRequest roFetchedReq = (CPerformRollbackRequest)SendMgmtRequest(roReq);			// may throw exception
				m_roOperationResult.Set(EMethodCode.PerformRollback, "", null, null);
				string[] astrCompleteMsg = new string[] { string.Format(StringResources.formComplete_Rollback_Text, roRollbackPoint.Generation, roRollbackPoint.DateTime) };
				m_roOperationResult.Set(EMethodCode.PerformRollback, "", astrCompleteMsg, null);
				m_roRollbackPendingDrives.Remove(strDriveLetter);
			}
			catch (Exception exc) {
				HandleException(exc);
				nRc = GetLtfsExitCode(exc);
			}
			Logger.Trace_ExitFunction("rc={0}", nRc);
			return nRc;
		}

		/// <summary>
		/// Performs perform execute ltfs prepare-rollback operation to the medium in the devrice that returns 0 or positive value as a return code, otherwise returns negative value. 
		/// strDriveLetter is [A-Z](uppercase only).
		/// </summary>
		/// <returns></returns>
		public int PrepareRollback(string strDriveLetter) {
			Logger.Trace_EnterFunction("DL={0}", strDriveLetter);
			int nRc = 0;

			try {
				CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter, flgThrowIfNotFound: true);
				IsMethodAvailable(EMethodCode.PrepareRollback, roDevInf, flgThrowIfNotAvaialble: true);					// may throw exception
				CPrepareRollbackRequest roReq = new CPrepareRollbackRequest();
				roReq.DriveLetter = strDriveLetter;

				CPrepareRollbackRequest roFetchedReq = (CPrepareRollbackRequest)SendMgmtRequest(roReq);			// may throw exception
				m_roRollbackPendingDrives.Add(strDriveLetter);
				m_roRollbackPointList = new List<CLtfsRollbackPoint>();
				foreach (CRollbackPoint roRollbackPoint in roFetchedReq.RollbackPointList) {
					CLtfsRollbackPoint roApiRollbackPoint = new CLtfsRollbackPoint(roRollbackPoint);
					m_roRollbackPointList.Add(roApiRollbackPoint);
				}
				m_roRollbackPointLists[strDriveLetter] = m_roRollbackPointList;
				m_roOperationResult.Set(EMethodCode.PrepareRollback, "", null, null);
			}
			catch (Exception exc) {
				HandleException(exc);
				nRc = GetLtfsExitCode(exc);
			}
			Logger.Trace_ExitFunction("rc={0}", nRc);
			return nRc;
		}

		/// <summary>
		/// Removes the drive letter assignment of the device.
		/// </summary>
		public int Unassign(string strDriveLetter) {
			Logger.Trace_EnterFunction("DL={0}", strDriveLetter);
			int nRc = 0;

			try {
				CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter, flgThrowIfNotFound: true);
				IsMethodAvailable(EMethodCode.Unassign, roDevInf, flgThrowIfNotAvaialble: true);					// may throw exception
				roDevInf.DriveLetter = "";
				CLtfsDeviceInfo[] aDevInfArray = new CLtfsDeviceInfo[] { roDevInf };
				CConfigureRequest roReq = new CConfigureRequest( aDevInfArray );

				SendMgmtRequest( roReq );					// may throw exception

				m_roOperationResult.Set(EMethodCode.Unassign, "", null, null);
			}
			catch (Exception exc) {
				HandleException(exc);
				nRc = GetLtfsExitCode(exc);
			}
			Logger.Trace_ExitFunction("rc={0}", nRc);
			return nRc;
		}

		internal void Init() {
			Terminate();	// may throw exception. but ignores.
			m_roRequester = new CMgmtRequester();
			m_roRequester.Open();				// may throw exception
		}

		public int Initialize() {
			Logger.Trace_EnterFunction();
			int nRc = 0;

			try {
				Init();
				m_roOperationResult.Set(EMethodCode.Initialize, "", null, null);
			}
			catch (Exception exc) {
				HandleException(exc);
				m_roRequester = null;
				nRc = GetLtfsExitCode(exc);
			}
			Logger.Trace_ExitFunction("rc={0}", nRc);
			return nRc;
		}

		public int Terminate() {
			int nRc = 0;
			Logger.Trace_EnterFunction();

			if (!object.ReferenceEquals(m_roRequester, null)) {
				// Execute cancel for pending drives
				string[] astrRollbackPendingDrives = m_roRollbackPendingDrives.ToArray();
				foreach (string strDrive in astrRollbackPendingDrives) {
					try {
						CancelRollback(strDrive);
					} catch(Exception) {
					}
				}

				m_roRequester.Close();
				m_roRequester = null;
			}
			m_roOperationResult.Set(EMethodCode.Terminate, "", null, null);
			Logger.Trace_ExitFunction("rc={0}", nRc);
			return nRc;
		}

		internal IList<CLtfsDeviceInfo> GetLeDeviceList() {
			Logger.Trace_EnterFunction();
			IList<CLtfsDeviceInfo> roDevInfList = GetDeviceList();						// may throw exception

			Logger.Trace_ExitFunction();
			return roDevInfList;
		}

		public int LeMount(string strDriveLetter, string strDriveAddress, string[] astrArgs) {
			Logger.Trace_EnterFunction("DL={0},DA={1}", strDriveLetter, strDriveAddress);
			int nRc = 0;

			try {
				CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveAddress(strDriveAddress, flgThrowIfNotFound: true);				// may throw exception
				if (roDevInf.IsDriveLetterAssigned) {
					throw new CConfigurationException(string.Format(MessageResources.LTFS60244E, strDriveAddress));
				}

				string[] astrLogicalDriveLetters = System.Environment.GetLogicalDrives();
				if (astrLogicalDriveLetters.Contains(string.Format("{0}:\\", strDriveLetter.ToUpper()))) {
					throw new CConfigurationException(string.Format(MessageResources.LTFS60243E, strDriveLetter));
				}

				roDevInf.DriveLetter = strDriveLetter;
				roDevInf.OptionalArgs = astrArgs;
				CLtfsDeviceInfo[] aDevInfArray = new CLtfsDeviceInfo[] { roDevInf };
				CLeConfigureRequest roReq = new CLeConfigureRequest(aDevInfArray);

				SendMgmtRequest(roReq);					// may throw exception

				m_roOperationResult.Set(EMethodCode.LeMount, "", null, null);
			}
			catch (Exception exc) {
				HandleException(exc);
				string strKey = CMgmtException.GetDataKeyName(CMgmtException.EDataKey.ExitCode);
				if (exc.Data.Contains(strKey)) {
					try {
						nRc = Convert.ToInt32( exc.Data[strKey] );
					}
					catch {
						nRc = GetLtfsExitCode(exc);
					}
				}
				else {
					nRc = GetLtfsExitCode(exc);
				}
			}
			Logger.Trace_ExitFunction("rc={0}", nRc);
			return nRc;
		}

		public int LeUnmount(string strDriveLetter) {
			Logger.Trace_EnterFunction("DL={0}", strDriveLetter);
			int nRc = 0;

			try {
				CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter, flgThrowIfNotFound: true);				// may throw exception

				roDevInf.DriveLetter = "";
				CLtfsDeviceInfo[] aDevInfArray = new CLtfsDeviceInfo[] { roDevInf };
				CLeConfigureRequest roReq = new CLeConfigureRequest(aDevInfArray);

				SendMgmtRequest(roReq);					// may throw exception

				m_roOperationResult.Set(EMethodCode.LeUnmount, "", null, null);
			}
			catch (Exception exc) {
				HandleException(exc);
				nRc = GetLtfsExitCode(exc);
			}
			Logger.Trace_ExitFunction("rc={0}", nRc);
			return nRc;
		}

		public int LeMountHelp(string[] astrOptArgs) {
			Logger.Trace_EnterFunction();
			int nRc = 0;

			try {
				CLeMountHelpRequest roHelpReq = new CLeMountHelpRequest();
				roHelpReq.OptArgs = astrOptArgs;

				CLeMountHelpRequest roFetchedReq = (CLeMountHelpRequest)SendMgmtRequest(roHelpReq);                                       // may throw exception
				nRc = roFetchedReq.HelpExitCode;
			}
			catch (Exception exc) {
				HandleException(exc);
				nRc = GetLtfsExitCode(exc);
			}
			Logger.Trace_ExitFunction("rc={0}", nRc);
			return nRc;
		}
	#endregion /* Public methods. For COM client programs. */
	}
}
