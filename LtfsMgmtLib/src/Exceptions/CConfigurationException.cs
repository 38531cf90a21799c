/*
 * Builds the exception used for a configuration error. The static Create method takes a finished
 * message and attaches the calling code location as data, but no device details. The constructors
 * only pass their arguments to CMgmtException and attach nothing.
 */
using System;
using System.Runtime.Serialization;


namespace LtfsMgmtLib.Exceptions
{
    /// <summary>
    /// Exception class used for a configuration error.
    /// </summary>
    public class CConfigurationException : CMgmtException
    {
        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public CConfigurationException()
        { }

        /// <summary>
        /// Constructor with exception message.
        /// </summary>
        /// <param name="strMsg">Exception message</param>
        public CConfigurationException(String strMsg)
            : base(strMsg)
        { }

        /// <summary>
        /// Protected constructor.  For serialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected CConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Constructor with exception message and inner exception.
        /// </summary>
        /// <param name="strMsg">Exception message</param>
        /// <param name="roInner">Inner exception</param>
        public CConfigurationException(String strMsg, Exception roInner)
            : base(strMsg, roInner)
        { }

        #endregion

        #region Static method

        /// <summary>
        /// Create an instance of the exception class.
        /// Set required message and add data.
        /// </summary>
        /// <param name="strMsg">Error message.</param>
        /// <param name="nSkipStackFrame">
        /// Number of frames to skip.
        /// 1: constructor, 2: Caller(default).
        /// (in some cases means to this method.)
        /// </param>
        /// <returns>Created instance.</returns>
        public static CConfigurationException Create(
            String strMsg,
            int nSkipStackFrame = 1)
        {
            // usually means the caller of this method
            System.Diagnostics.StackFrame roStackFrame
                = new System.Diagnostics.StackFrame(nSkipStackFrame, true);

            // The message is used exactly as given, with no resource lookup or formatting, so the
            // caller supplies the final text; no inner exception is kept.
            CConfigurationException roExp
                = new CConfigurationException(strMsg);
            // As in the medium-status Create, one is added for the frame that this method itself
            // adds, so the default of 1 becomes 2.
            roExp.SetDataByStackFrame(nSkipStackFrame + 1);	    // Caller of this method

            // The result is returned rather than thrown, so callers must throw it themselves.
            return (roExp);
        }

        #endregion
    }
}
