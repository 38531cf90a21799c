using System.Runtime.Serialization;

namespace LtfsMgmtLib.Base
{
    /// <summary>
    /// The severity level for logging message.
    /// This enum should be synced with the logging driver's enum and definition file.
    /// </summary>
    [DataContractAttribute]
    public enum EMessageLevel
    {
        /// <summary>
        /// !! Used internally only; for output level, value should be >= 0.
        /// If the output level is set to a default value, the level will be taken from the logging driver.
        /// If the message level is set to this value, the output level won't be referenced and will be put
        /// out to log.
        /// </summary>
        [EnumMember]
        DEFAULT = -1,
        [EnumMember]
        ERROR = 0,
        [EnumMember]
        WARNING = 1,
        [EnumMember]
        INFORMATION = 2,
        [EnumMember]
        DEBUG = 3,
        [EnumMember]
        TRACE = 4,
        [EnumMember]
        FULL_TRACE = 5,
        /// <summary>
        /// Special value to indicate an internal logging
        /// </summary>
        [EnumMember]
        SPECIAL_INTERNAL_ONLY = 100
    }

    /*
     * 2013-05-02 LTFS Alpha: interface to logger; currently, it implement message map style logging
     * 2012-12-11 Structure based on current member and property construct; readjusted member functions
     */
    public interface ILogger
    {
        #region Readonly Properties

        /// <summary>
        /// Indicate whether the logger is the default output stream; if so, all message map will be resolved into actual message
        /// </summary>
        bool IsDefaultLogger { get; }

        #endregion

        #region Read/Write Properties

        /// <summary>
        /// The log output level
        /// </summary>
        EMessageLevel LogLevel { get; set; }

        #endregion

        #region Write Methods

        /// <summary>
        /// !! Cannot be a message map form !!
        /// Write out a message to the logger. The message will be written with message level = default;
        /// when the message map is resolved, the message will appear as is.
        /// </summary>
        /// <param name="strMessage"></param>
        void LogMessage( string strMessage );

        /// <summary>
        /// !! Cannot be a message map form !!
        /// </summary>
        /// <param name="strFormat"></param>
        /// <param name="aroArgs"></param>
        void LogMessage( string strFormat, params object[] aroArgs );

        /// <summary>
        /// Write out a log from message map
        /// </summary>
        /// <param name="idMessage"></param>
        /// <param name="strMessage"></param>
        void LogMessage( int idMessage, EMessageLevel eLogLevel, string strMessage );

        #endregion

        #region Trace Methods

        void Trace_EnterFunction();
        void Trace_EnterFunction( string strMsg );
        void Trace_EnterFunction( string strFormat, params object[] aroArg );
        void Trace_ExitFunction();
        void Trace_ExitFunction( string strMsg );
        void Trace_ExitFunction( string strFormat, params object[] aroArg );
        void Trace_Debug( string strMsg );
        void Trace_Debug( string strFormat, params object[] aroArg );
        #endregion

    }

    public interface ILogging
    {
        #region Member Properties

        ILogger Logger { get; set; }

        #endregion
    }
}
