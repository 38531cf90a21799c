/*
 * Decides a log level, builds a caller-location prefix from a stack frame, splits message text
 * into id, level and body, and forwards the result to LogReport.SendLog when the message level
 * passes. The level comes from the registry when the object is built; assigning DEFAULT arms
 * m_nCheckLogLevel so later reads of LogLevel reload the common registry level and a per-component
 * override. Each public overload passes m_nInitialSkipStackFrame, and every inner call adds one,
 * so the StackFrame lands on the code that called the public method. CMgmtServerLogger only
 * supplies the registry location of its component level.
 */
using System.Diagnostics;
using LtfsMgmtLib.AncientCode.PanelCommon;
using RegistryAccess = LtfsMgmtLib.AncientCode.LtfsManager.RegistryAccess;

namespace LtfsMgmtLib.Base
{
    /// <summary>
    /// Logger whose level and prefix switches are per instance; DefaultLogger is a shared instance
    /// built during type initialization.
    /// </summary>
    public class CLogger : ILogger
    {
        /// <summary>
        /// Counts the frame of the public overload itself, so the prefix names that overload's
        /// caller rather than the overload.
        /// </summary>
        private const int m_nInitialSkipStackFrame = 1;

        // static フィールド
        private static CLogger sm_roDefaultLogger = CreateDefaultLogger();

        // low level アクセス
        public CLogger()
        {
            // Major, minor and build are read but not used; only the level and the check flag are
            // kept.
            int nMajor;
            int nMinor;
            int nBuild;
            int nLevel;
            int nCheckLogLevel;
            // When the registry read fails, the field initializers stay in force: INFORMATION with
            // no rechecking.
            if (RegistryAccess.GetLogLevel(out nMajor, out nMinor, out nBuild, out nLevel, out nCheckLogLevel))
            {
                this.m_eLogLevel = (EMessageLevel)nLevel;
                // A positive value makes the next LogLevel read go back to the registry through
                // GetLogLevel.
                this.m_nCheckLogLevel = nCheckLogLevel;
            }

            // Trace output carries a location prefix by default, plain messages do not.
            this.IsTracePrefixOn = true;
            this.IsMessagePrefixOn = false;
        }
        /// <summary>
        /// Field initializers run first, so an explicit level replaces INFORMATION, and DEFAULT
        /// queries the registry at once through the setter.
        /// </summary>
        public CLogger(EMessageLevel eLogLevel)
        {
            // デフォルト値で初期化した後に、指定されたレベルを使用する。
            this.LogLevel = eLogLevel;

            this.IsTracePrefixOn = true;
            this.IsMessagePrefixOn = false;
        }
        /// <summary>
        /// The flag is private and set only here, so only instances built by this method report
        /// IsDefaultLogger as true.
        /// </summary>
        private static CLogger CreateDefaultLogger()
        {
            CLogger roObj = new CLogger();
            roObj.m_isDefaultLogger = true;
            return roObj;
        }

        // 専用フィールド

        private bool m_isDefaultLogger;
        public bool IsDefaultLogger { get { return this.m_isDefaultLogger; } }

        // static プロパティ
        public static CLogger DefaultLogger { get { return sm_roDefaultLogger; } }

        // プロパティ
        protected int m_nCheckLogLevel = 0;
        /// <summary>
        /// Cached level; GetLogLevel may overwrite it whenever m_nCheckLogLevel is positive.
        /// </summary>
        protected EMessageLevel m_eLogLevel = EMessageLevel.INFORMATION;
        /// <summary>
        /// Reading this property is not free: it calls the virtual GetLogLevel, which can touch the
        /// registry on each read.
        /// </summary>
        public EMessageLevel LogLevel
        {
            get
            {
                return this.GetLogLevel();
            }
            set
            {
                // DEFAULT is never stored as a level; GetLogLevel immediately replaces m_eLogLevel
                // with the registry result and sets m_nCheckLogLevel from the registry, so
                // rechecking continues only if the registry asks for it.
                if (value == EMessageLevel.DEFAULT)
                {
                    this.m_nCheckLogLevel = 1;
                    this.GetLogLevel();
                    //++++++++
                    // デフォルト値の取得処理に際しては、Level.Information で取得してはならない。
                    // LogLevel.Default の設定は、共通設定の取得を指示するだけに留めること。
                    // もし Level.Information で取得処理を実行した場合、deadlock になる可能性がある。
                    // 真っ先に行われる設定要求は、LtfsMgr のログ出力スイッチの設定である。
                    // 通常は、CLogger に使用させるレベルでトレース出力するのだが、
                    // この再設定で共通（デフォルト）設定を参照しに行き、しかも情報トレースの
                    // 出力で同じLogLevel を参照しに行くと、CLogger の初期化処理が２度行われて deadlock が発生する。
                    //++++++++
                }
                else
                {
                    // An explicit level stops all registry lookups until DEFAULT is assigned
                    // again.
                    this.m_nCheckLogLevel = 0;
                    this.m_eLogLevel = value;
                }
            }
        }
        public bool IsMessagePrefixOn { get; set; }
        public bool IsTracePrefixOn { get; set; }

        /// <summary>
        /// Message and trace prefixes start from the same two resource formats; they can be changed
        /// separately afterwards.
        /// </summary>
        protected string m_strMessagePrefixFormat = LtfsMgmtRes.Properties.MessageResources.TRACE_PREFIX;
        protected string m_strMessagePrefixFormatFull = LtfsMgmtRes.Properties.MessageResources.TRACE_PREFIX_FULL;
        public string MessagePrefixFormat
        {
            get { return this.m_strMessagePrefixFormat; }
            // Null becomes an empty string; when both the short and the full format are empty,
            // MakePrefix produces no prefix.
            set { this.m_strMessagePrefixFormat = object.ReferenceEquals(value, null) ? "" : value; }
        }
        public string MessagePrefixFormatFull
        {
            get { return this.m_strMessagePrefixFormatFull; }
            set { this.m_strMessagePrefixFormatFull = object.ReferenceEquals(value, null) ? "" : value; }
        }
        protected string m_strTracePrefixFormat = LtfsMgmtRes.Properties.MessageResources.TRACE_PREFIX;
        protected string m_strTracePrefixFormatFull = LtfsMgmtRes.Properties.MessageResources.TRACE_PREFIX_FULL;
        public string TracePrefixFormat
        {
            get { return this.m_strTracePrefixFormat; }
            set { this.m_strTracePrefixFormat = object.ReferenceEquals(value, null) ? "" : value; }
        }
        public string TracePrefixFormatFull
        {
            get { return this.m_strTracePrefixFormatFull; }
            set { this.m_strTracePrefixFormatFull = object.ReferenceEquals(value, null) ? "" : value; }
        }
        /// <summary>
        /// Returns INFORMATION and a check value of 0 when the registry cannot be read, so callers
        /// always get a usable level.
        /// </summary>
        public static EMessageLevel GetDefaultLogLevel(out int nCheckLogLevel)
        {
            int nMajor;
            int nMinor;
            int nBuild;
            int nLevel;
            if (!RegistryAccess.GetLogLevel(out nMajor, out nMinor, out nBuild, out nLevel, out nCheckLogLevel))
            {
                nLevel = (int)EMessageLevel.INFORMATION;
                nCheckLogLevel = 0;
            }
            return (EMessageLevel)nLevel;
        }
        /// <summary>
        /// The base logger has no component-specific setting; returning false makes
        /// GetComponentUniqueLogLevel yield -1.
        /// </summary>
        public virtual bool GetComponentUniqueRegistryName(out string strKeyName, out string strValueName)
        {
            bool blRc = false;
            strKeyName = "";
            strValueName = "";
            return blRc;
        }
        /// <summary>
        /// Yields -1, cast to the enum, when there is no component registry name, when the value is
        /// absent (GetValue returns the -1 default), or when reading or casting throws, for example
        /// on a missing key or a non-integer value.
        /// </summary>
        public virtual EMessageLevel GetComponentUniqueLogLevel()
        {
            string strKeyName;
            string strValueName;
            int nLevel = -1;

            if (this.GetComponentUniqueRegistryName(out strKeyName, out strValueName))
            {
                try
                {
                    nLevel = (int)Microsoft.Win32.Registry.GetValue(strKeyName, strValueName, -1);
                }
                catch (System.Exception)
                {
                    nLevel = -1;
                }
            }
            return (EMessageLevel)nLevel;
        }

        /// <summary>
        /// Only does registry work while m_nCheckLogLevel is positive; otherwise it returns the
        /// cached level.
        /// </summary>
        public virtual EMessageLevel GetLogLevel()
        {
            if (0 < this.m_nCheckLogLevel)
            {
                // デフォルト値を設定する。
                int nCheckLogLevelDefault;
                EMessageLevel eLogLevelDefault = GetDefaultLogLevel(out nCheckLogLevelDefault);
                // 情報の要求元側に限定的な情報を返す。
                EMessageLevel eLogLevelComponent = this.GetComponentUniqueLogLevel();
                // The component value wins unless it equals DEFAULT, in which case the common
                // registry level is used.
                this.m_eLogLevel = (eLogLevelComponent == EMessageLevel.DEFAULT) ? eLogLevelDefault : eLogLevelComponent;
                // Taking the check flag from the registry means a stored 0 turns later reads back
                // into plain cache hits.
                this.m_nCheckLogLevel = nCheckLogLevelDefault;
            }

            return this.m_eLogLevel;
        }
        
        /// <summary>
        /// Returns an empty string for a null frame, for two empty formats, or on any exception.
        /// With no file name (no symbol information) it uses the short format with {0} class and
        /// {1} method; otherwise the full format also gets {2} base file name and {3} line.
        /// </summary>
        public static string MakePrefix(StackFrame roSF, string strPrefixFormat, string strPrefixFormatFull)
        {
            string myPrefix = "";

            try
            {
                if (object.ReferenceEquals(roSF, null))
                {
                    return "";
                }
                else if ((strPrefixFormat.Length <= 0) && (strPrefixFormatFull.Length <= 0))
                {
                    return "";
                }

                int myLineNumber = roSF.GetFileLineNumber();
                string myFileName = roSF.GetFileName();
                string myFunctionName = roSF.GetMethod().Name;
                // A null DeclaringType throws here and is caught below, giving an empty prefix.
                string myClassName = roSF.GetMethod().DeclaringType.Name;

                if (myFunctionName == null)
                {
                    myFunctionName = "";
                }
                if (myClassName == null)
                {
                    myClassName = "";
                }
                if (myFileName == null)
                {
                    myFileName = "";
                }

                if (myFileName.Length <= 0)
                {
                    myPrefix = string.Format(strPrefixFormat, myClassName, myFunctionName);
                }
                else
                {
                    // "LtfsMgmtLib\Base\CEventLog.cs" or "e:\svn\trunk\06_Common\LtfsMgmt\LtfsMgmtLib\Base\CEventLog.cs"
                    int nBasenameOffset = myFileName.LastIndexOf("\\");
                    // Only backslash separators are stripped; a path using forward slashes is kept
                    // whole.
                    if (0 <= nBasenameOffset)
                    {
                        myFileName = myFileName.Substring(nBasenameOffset + 1);
                        // "LtfsMgmtLib\Base\CEventLog.cs" -> myFileName=="CEventLog.cs"
                    }

                    myPrefix = string.Format(strPrefixFormatFull, myClassName, myFunctionName, myFileName, myLineNumber);
                }
            }
            catch (System.Exception)
            {
                myPrefix = "";
            }

            return myPrefix;
        }
        protected virtual string GetMessagePrefix(int nSkipStackFrame)
        {
            string strPrefix = "";
            if (this.IsMessagePrefixOn)
            {
                // The extra frame skips this method itself; true asks for file and line
                // information.
                StackFrame roSF = new StackFrame(nSkipStackFrame + 1, true);
                strPrefix = CLogger.MakePrefix(roSF, this.MessagePrefixFormat, this.MessagePrefixFormatFull);
            }
            return strPrefix;
        }
        protected virtual string GetTracePrefix(int nSkipStackFrame)
        {
            string strPrefix = "";
            if (this.IsTracePrefixOn)
            {
                StackFrame roSF = new StackFrame(nSkipStackFrame + 1, true);
                strPrefix = CLogger.MakePrefix(roSF, this.TracePrefixFormat, this.TracePrefixFormatFull);
            }
            return strPrefix;
        }

        // Message を解析して、メッセージ要素を分離する。
        public void ParseMessage(string strMessage,
            out string strMsgPrefix, out int nMsgID, out EMessageLevel eMsgLevel, out string strMsgBody)
        {
            // The pattern comes from resources and must define the named groups msg_prefix,
            // msg_id, msg_level and msg_body used below; it is compiled anew on every call.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(LtfsMgmtLib.Properties.InternalResources.REGEX_PARSE_LTFS_MESSAGE);
            System.Text.RegularExpressions.Match m = regex.Match(strMessage);

            if (m.Success)
            {
                System.Text.RegularExpressions.GroupCollection groups = m.Groups;

                nMsgID = System.Convert.ToInt32(groups["msg_id"].Value);
                strMsgBody = groups["msg_body"].Value;
                strMsgPrefix = groups["msg_prefix"].Value;

                string strMsgLevel = groups["msg_level"].Value;
                // The level letter maps onto the enum; any other letter falls back to INFORMATION.
                switch (strMsgLevel)
                {
                    case "E":
                        eMsgLevel = EMessageLevel.ERROR;
                        break;
                    case "W":
                        eMsgLevel = EMessageLevel.WARNING;
                        break;
                    case "I":
                        eMsgLevel = EMessageLevel.INFORMATION;
                        break;
                    case "D":
                        eMsgLevel = EMessageLevel.DEBUG;
                        break;
                    case "T":
                        eMsgLevel = EMessageLevel.TRACE;
                        break;
                    case "F":
                        eMsgLevel = EMessageLevel.FULL_TRACE;
                        break;
                    case "S":
                        eMsgLevel = EMessageLevel.SPECIAL_INTERNAL_ONLY;
                        break;
                    default:
                        eMsgLevel = EMessageLevel.INFORMATION;
                        break;
                }
            }
            else
            {
                // Unmatched text is logged whole as the body with id -1 at INFORMATION level.
                nMsgID = -1;
                strMsgBody = strMessage;
                strMsgPrefix = "";
                eMsgLevel = EMessageLevel.INFORMATION;
            }
        }

        // low level API
        public void LogMessage(int nSkipStackFrame, string strMessage)
        {
            // The level is taken from the parsed text; the parsed prefix is discarded and replaced
            // by a fresh location prefix further down.
            int idMessage;
            string strBody;
            string strPrefix;
            EMessageLevel eLogLevel;

            this.ParseMessage(strMessage, out strPrefix, out idMessage, out eLogLevel, out strBody);
            this.LogMessage(nSkipStackFrame + 1, idMessage, eLogLevel, strBody);
        }

        // 通常
        public void LogMessage(string strMessage)
        {
            // 意味的は使わないが、呼び出しスタックをひとつ戻して呼び出し元の情報を採取する。
            this.LogMessage(m_nInitialSkipStackFrame, strMessage);
        }

        // 不正回避用
        public void LogMessage(string strFormat, params object[] aroArgs)
        {
            // 意味的は使わないが、呼び出しスタックをひとつ戻して呼び出し元の情報を採取する。
            this.LogMessage(m_nInitialSkipStackFrame, string.Format(strFormat, aroArgs));
        }

        /// <summary>
        /// Level and id are supplied by the caller, so no parsing takes place.
        /// </summary>
        public void LogMessage(int idMessage, EMessageLevel eMsgLevel, string strMessage)
        {
            // 意味的は使わないが、呼び出しスタックをひとつ戻して呼び出し元の情報を採取する。
            this.LogMessage(m_nInitialSkipStackFrame, idMessage, eMsgLevel, strMessage);
        }
        public void LogMessage(int nSkipStackFrame, int idMessage, EMessageLevel eMsgLevel, string strMsg)
        {
            // Adding one skips this method's frame before GetMessagePrefix adds its own.
            string strMessage = this.GetMessagePrefix(nSkipStackFrame + 1) + strMsg;
            this.SendLog(idMessage, eMsgLevel, strMessage);
        }

        /// <summary>
        /// Same as the message path, but the prefix is controlled by IsTracePrefixOn and the trace
        /// formats.
        /// </summary>
        public void LogTrace(int nSkipStackFrame, string strMessage)
        {
            int idMessage;
            string strBody;
            string strPrefix;
            EMessageLevel eMsgLevel;
            this.ParseMessage(strMessage, out strPrefix, out idMessage, out eMsgLevel, out strBody);

            this.LogTrace(nSkipStackFrame + 1, idMessage, eMsgLevel, strBody);
        }

        public void LogTrace(int nSkipStackFrame, int idMessage, EMessageLevel eMsgLevel, string strMsg)
        {
            string strMessage = this.GetTracePrefix(nSkipStackFrame + 1) + strMsg;
            this.SendLog(idMessage, eMsgLevel, strMessage);
        }

        // high level API
        public void Trace_EnterFunction()
        {
            //++++++++
            // 意味的は使わないが、呼び出しスタックをひとつ戻して呼び出し元の情報を採取する。
            // これは、ログ出力スイッチの現在値から、返される値を変更する必要がある為。
            //++++++++
            this.Trace_EnterFunction(m_nInitialSkipStackFrame, "");
        }

        public void Trace_EnterFunction(string strMsg)
        {
            //++++++++
            // 意味的は使わないが、呼び出しスタックをひとつ戻して呼び出し元の情報を採取する。
            // これは、ログ出力スイッチの現在値から、返される値を変更する必要がある為。
            //++++++++
            this.Trace_EnterFunction(m_nInitialSkipStackFrame, strMsg);
        }

        public void Trace_EnterFunction(string strFormat, params object[] aroArg)
        {
            //++++++++
            // 意味的は使わないが、呼び出しスタックをひとつ戻して呼び出し元の情報を採取する。
            // これは、ログ出力スイッチの現在値から、返される値を変更する必要がある為。
            //++++++++
            this.Trace_EnterFunction(m_nInitialSkipStackFrame, string.Format(strFormat, aroArg));
        }

        public void Trace_EnterFunction(int nSkipStackFrame, string strTrace)
        {
            // This first gate compares against TRACE; the formatted resource text is then parsed,
            // and SendLog checks the level parsed from that text a second time.
            if (EMessageLevel.TRACE <= this.LogLevel)
            {
                this.LogTrace(nSkipStackFrame + 1,
                               string.Format(LtfsMgmtRes.Properties.MessageResources.LTFS60901F, strTrace));
            }
        }

        /// <summary>
        /// With the forwarding frames counted, the prefix names the method that called this one.
        /// </summary>
        public void Trace_ExitFunction()
        {
            //++++++++
            // 意味的は使わないが、呼び出しスタックをひとつ戻して呼び出し元の情報を採取する。
            // これは、ログ出力スイッチの現在値から、返される値を変更する必要がある為。
            //++++++++
            this.Trace_ExitFunction(m_nInitialSkipStackFrame, "");
        }

        public void Trace_ExitFunction(string strMsg)
        {
            //++++++++
            // 意味的は使わないが、呼び出しスタックをひとつ戻して呼び出し元の情報を採取する。
            // これは、ログ出力スイッチの現在値から、返される値を変更する必要がある為。
            //++++++++
            this.Trace_ExitFunction(m_nInitialSkipStackFrame, strMsg);
        }

        public void Trace_ExitFunction(string strFormat, params object[] aroArg)
        {
            //++++++++
            // 意味的は使わないが、呼び出しスタックをひとつ戻して呼び出し元の情報を採取する。
            // これは、ログ出力スイッチの現在値から、返される値を変更する必要がある為。
            //++++++++
            this.Trace_ExitFunction(m_nInitialSkipStackFrame, string.Format(strFormat, aroArg));
        }

        /// <summary>
        /// Uses the exit resource format; otherwise it matches Trace_EnterFunction, including the
        /// double level check.
        /// </summary>
        public void Trace_ExitFunction(int nSkipStackFrame, string strTrace)
        {
            if (EMessageLevel.TRACE <= this.LogLevel)
            {
                this.LogTrace(nSkipStackFrame + 1,
                               string.Format(LtfsMgmtRes.Properties.MessageResources.LTFS60902F, strTrace));
            }
        }

        public void Trace_Debug(string strMsg)
        {
            //++++++++
            // 意味的は使わないが、呼び出しスタックをひとつ戻して呼び出し元の情報を採取する。
            // これは、ログ出力スイッチの現在値から、返される値を変更する必要がある為。
            //++++++++
            this.Trace_Debug(m_nInitialSkipStackFrame, strMsg);
        }

        public void Trace_Debug(string strFormat, params object[] aroArg)
        {
            //++++++++
            // 意味的は使わないが、呼び出しスタックをひとつ戻して呼び出し元の情報を採取する。
            // これは、ログ出力スイッチの現在値から、返される値を変更する必要がある為。
            //++++++++
            this.Trace_Debug(m_nInitialSkipStackFrame, string.Format(strFormat, aroArg));
        }

        /// <summary>
        /// Gated on TRACE like the enter and exit traces, but formatted with its own resource
        /// string.
        /// </summary>
        public void Trace_Debug(int nSkipStackFrame, string strTrace)
        {
            if (EMessageLevel.TRACE <= this.LogLevel)
            {
                this.LogTrace(nSkipStackFrame + 1,
                               string.Format(LtfsMgmtRes.Properties.MessageResources.LTFS60903F, strTrace));
            }
        }

        /// <summary>
        /// A message passes only when its level is numerically at or below LogLevel, the same
        /// ordering the TRACE gates use; the level is passed to LogReport by numeric cast.
        /// </summary>
        protected void SendLog(int idMessage, EMessageLevel eMsgLevel, string strMessage)
        {
            if (eMsgLevel <= this.LogLevel)
            {
                LogReport.SendLog(idMessage, strMessage, (LogReport.ltfs_log_levels)eMsgLevel, true);
            }
        }
    }

    /// <summary>
    /// LtfsMgmtServerの出力制御
    /// </summary>
    public class CMgmtServerLogger : CLogger
    {
        // low level アクセス
        public CMgmtServerLogger()
            : base()
        {
        }
        public CMgmtServerLogger(EMessageLevel eLogLevel)
            : base(eLogLevel)
        {
        }
        /// <summary>
        /// The key string includes the hive, as Registry.GetValue expects; always returns true, so
        /// the component lookup is always attempted.
        /// </summary>
        public override bool GetComponentUniqueRegistryName(out string strKeyName, out string strValueName)
        {
            bool blRc = true;
            strKeyName = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\LtfsMgr\Log";
            strValueName = "LogMgmtSvc";
            return blRc;
        }
    }
}
