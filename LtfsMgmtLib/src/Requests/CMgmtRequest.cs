/*
 * Defines the DataContract base class for management requests. It carries the request and
 * requester ids, target drive letter, refresh flags, log level, progress stage, an optional
 * status-message array and the last fault. GetKnownTypes lists the subclasses the serializer may
 * meet where a CMgmtRequest is declared. IsError and ThrowIfError turn a stored fault into an
 * exception. A status message is flagged as an error by a one-character prefix:
 * MakeErrorStatusMessage adds it, and IsErrorStatusMessage detects and strips it.
 * CPrepareRollbackRequest adds a rollback point list.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

using LtfsMgmtLib.Base;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtLib.Requester;
using LtfsMgmtLib.Requests.LE;


namespace LtfsMgmtLib.Requests
{
  #region  Class

  /// <summary>
  /// The serializer calls the named static method to find derived types; a subclass sent as
  /// CMgmtRequest but missing from that list cannot be serialized or deserialized.
  /// </summary>
  [KnownType("GetKnownTypes")]
  [DataContract]
  public class CMgmtRequest
  {
    #region  Enums

    [DataContract]
    public enum EProgress
    {
      [EnumMember] NONE,
      [EnumMember] DONE,
      /// <summary>
      /// Setting this member to 0x10 numbers the rest upward: MEDIUM_UNMOUNTED is 0x11 and so on to
      /// STATUS_MESSAGE at 0x1E, while NONE and DONE stay 0 and 1.
      /// </summary>
      [EnumMember] MEDIUM_UNMOUNTING = 0x10,
      [EnumMember] MEDIUM_UNMOUNTED,
      [EnumMember] MEDIUM_EJECTING,
      [EnumMember] MEDIUM_EJECTED,
      [EnumMember] MEDIUM_MOUNTING,
      [EnumMember] MEDIUM_MOUNTED,
      [EnumMember] ROLLBACK_RETRIEVING,
      [EnumMember] ROLLBACK_RETRIEVED,
      [EnumMember] ROLLBACK_ROLLINGBACK,
      [EnumMember] ROLLBACK_ROLLEDBACK,
      [EnumMember] CHECK_CHECKING,
      [EnumMember] CHECK_CHECKED,
      [EnumMember] FORMAT_FORMATTING,
      [EnumMember] FORMAT_FORMATTED,
      [EnumMember] STATUS_MESSAGE,
    }

    #endregion

    #region  Member Variables

    /// <summary>
    /// DataContract deserialization does not run field initializers, so after crossing the wire
    /// these fields hold only what the stream carried, or their type defaults.
    /// </summary>
    [DataMember]
    private CRequestID m_roRequestID = new CRequestID();
    [DataMember]
    private CRequesterID m_roRequesterID;
    [DataMember]
    private string m_strDriveLetter = "";
    [DataMember]
    private bool m_flgRefreshDeviceMap = true;
    [DataMember]
    private EMessageLevel m_eLogLevel = EMessageLevel.INFORMATION;
    [DataMember]
    private CMgmtFault m_roFault;
    [DataMember]
    private EProgress m_eProgress;
    [DataMember]
    private bool m_flgRefreshMediaState = false;
    [DataMember]
    private string[] m_astrStatusMessage = null;

    #endregion

    #region  Properties

    /// <summary>
    /// (RO) RequesterID.
    /// </summary>
    public CRequesterID RequesterID
    {
      get { return m_roRequesterID; }
      // Only this assembly can assign the requester; until then the value is null.
      internal set { 
          m_roRequesterID = value;
      }
    }

    /// <summary>
    /// (RO) RequestID.
    /// </summary>
    public CRequestID RequestID
    {
      get { return m_roRequestID; }
    }

    /// <summary>
    /// (RW) MgmtFault object reporting the latest fault.
    /// </summary>
    public CMgmtFault LastFault
    {
      get { return m_roFault; }
      set { m_roFault = value; }
    }

    /// <summary>
    /// (RW) IMgmtRequester object.
    /// </summary>
    public IMgmtRequester RequesterCallBack
    {
      // Not a data member, so the callback is never serialized and is null on a deserialized copy.
      get;
      set;
    }

    /// <summary>
    /// (RO) Progress.
    /// </summary>
    public EProgress Progress
    {
      get { return m_eProgress; }
      internal set { m_eProgress = value; }
    }

    /// <summary>
    /// (RW) DriveLetter.
    /// </summary>
    public string DriveLetter
    {
      get {
        // Null or empty yields "", otherwise an upper-cased copy, so "e" reads back as "E". The
        // setter calls ToUpper on its value, so it needs a non-null string.
        if (!String.IsNullOrEmpty(m_strDriveLetter))
        {
          return m_strDriveLetter.ToUpper();
        }
        return "";
      }
      set { m_strDriveLetter = value.ToUpper(); }
    }

    /// <summary>
    /// (RW) RefreshDeviceMap.
    /// </summary>
    public bool RefreshDeviceMap
    {
      get { return m_flgRefreshDeviceMap; }
      set { m_flgRefreshDeviceMap = value; }
    }

    /// <summary>
    /// (RW) RefreshMediaState.
    /// </summary>
    public bool RefreshMediaState
    {
      get { return m_flgRefreshMediaState; }
      set { m_flgRefreshMediaState = value; }
    }

    /// <summary>
    /// (RW) LogLevel.
    /// </summary>
    public EMessageLevel LogLevel
    {
      get { return m_eLogLevel; }
      set { m_eLogLevel = value; }
    }

    /// <summary>
    /// (RW) Status message array of messages to report at once.
    /// </summary>
    public string[] StatusMessage
    {
      // The array reference is stored and returned as is; it is null until assigned.
      get { return m_astrStatusMessage; }
      set { m_astrStatusMessage = value; }
    }

    /// <summary>
    /// (RO) Error Status Message Overhead Mark
    /// </summary>
    public static char ErrorStatusMessageMark
    {
      // A single control character at index 0 marks a status message as an error message.
      get { return '\u0007'; }
    }

    /// <summary>
    /// GetKnownTypes .
    /// KnownTypesの追加はここに追加する。
    /// </summary>
    private static Type[] GetKnownTypes()
    {
      // Requestクラスがここに明示的に記述されていないとダメ
    return new Type[] {
      typeof(CCancelRollbackRequest),
      typeof(CCheckRequest),
      typeof(CConfigureRequest),
      typeof(CEjectRequest),
      typeof(CFormatRequest),
      typeof(CUnformatRequest),
      typeof(CGetDeviceInfoRequest),
      typeof(CGetDeviceListRequest),
      typeof(CLoadRequest),
      typeof(CPerformRollbackRequest),
      typeof(CPrepareRollbackRequest),
      typeof(CLeMgmtRequest),
      typeof(LtfsMgmtLib.Requests.LE.CLeConfigureRequest),
      typeof(LtfsMgmtLib.Requests.LE.CLeGetDeviceListRequest),
      typeof(LtfsMgmtLib.Requests.LE.CLeMountHelpRequest)
      };
    }

    #endregion


    /// <summary>
    /// ToString Overried.
    /// </summary>
    /// <returns>describe.</returns>
    public override string ToString()
    {
      StringBuilder roStringBuilder = new StringBuilder();
      // Produces text such as "<request id>:CEjectRequest{DriveLetter=E,Progress=MEDIUM_EJECTED}",
      // with the id formatted by its own ToString.
      roStringBuilder.AppendFormat("{0}:{1}", m_roRequestID, this.GetType().Name);
      roStringBuilder.Append("{");

      roStringBuilder.AppendFormat("{0}={1},", "DriveLetter", DriveLetter);
      roStringBuilder.AppendFormat("{0}={1}", "Progress", Progress);

      roStringBuilder.Append("}");
      return roStringBuilder.ToString();
    }

    /// <summary>
    /// Query whether a fault is reported.
    /// </summary>
    /// <returns>
    /// true if LastFault is set; false otherwise.
    /// </returns>
    public bool IsError()
    {
      return !(LastFault == null);
    }

    /// <summary>
    /// Throw IF exists the Error.
    /// </summary>
    public void ThrowIfError()
    {
      if (IsError())
      {
        // Raises whatever exception the stored fault converts to; with no fault, the call returns
        // silently.
        throw LastFault.ConvertToException();
      }
    }

    /// <summary>
    /// Prefixes the mark, so "Tape busy" becomes mark+"Tape busy", one character longer; a null
    /// message yields the mark alone.
    /// </summary>
    public static string MakeErrorStatusMessage(string strMsg)
    {
      StringBuilder roSB = new StringBuilder();
      roSB.Append(ErrorStatusMessageMark);
      roSB.Append(strMsg);
      return roSB.ToString();
    }

    public static bool IsErrorStatusMessage(string strMsgToCheck, out string strMsg)
    {
      // A null input is reported as a non-error with an empty message, so callers always get a
      // non-null output string.
      if (ReferenceEquals(strMsgToCheck, null))
      {
        strMsg = "";
        return false;
      }

      // Only a mark at index 0 counts: mark+"Tape busy" returns true with "Tape busy", while "" or
      // "a"+mark returns false and passes through unchanged.
      bool flg = (strMsgToCheck.IndexOf(ErrorStatusMessageMark) == 0);
      strMsg = (flg ? strMsgToCheck.Substring(1) : strMsgToCheck);
      return flg;
    }
  }
  #endregion

  /// <summary>
  /// A request whose result is the list of rollback points; this assembly fills the list, and it
  /// stays null until then. It is listed in GetKnownTypes.
  /// </summary>
  [DataContract]
  public class CPrepareRollbackRequest : CMgmtRequest
  {
    #region  Member Variables

    [DataMember]
    protected System.Collections.Generic.List<CRollbackPoint> m_roRollbackPointList = null;

    #endregion

    #region  Properties

    /// <summary>
    /// (RO) RollbackPoint List.
    /// </summary>
    public System.Collections.Generic.List<CRollbackPoint> RollbackPointList
    {
      get { return m_roRollbackPointList; }
      internal set { m_roRollbackPointList = value; }
    }

    #endregion
  }
}
