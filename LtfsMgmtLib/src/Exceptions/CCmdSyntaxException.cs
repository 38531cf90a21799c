/*
 * Defines the command-syntax error, a CMgmtException subtype whose Create factory fills in a fixed
 * message from the resource class. It also records the calling method and class in Data through
 * the inherited stack-frame setter, so callers pass no text of their own.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;
using LtfsMgmtRes.Properties;

namespace LtfsMgmtLib.Exceptions
{
    /// <summary>
    /// Which command-line syntax check failed.
    /// </summary>
    public enum ECmdLineMsgCode
    {
        SYNTAX_FORMAT_PARAMS_INVALID
    }

    /// <summary>
    /// Exception class to indicate LTFS Management Library
    /// </summary>
    public class CCmdSyntaxException : CMgmtException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CCmdSyntaxException() : base()
        {
        }

        /// <summary>
        /// Constructor with message
        /// </summary>
        /// <param name="strMsg">Message of this Exception.</param>
        public CCmdSyntaxException(string strMsg) : base(strMsg)
        {
        }

        /// <summary>
        /// Constructor with serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected CCmdSyntaxException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Constructor which receives inner exception
        /// </summary>
        /// <param name="strMsg">Message of this Exception.</param>
        /// <param name="roInner">Inner Exception</param>
        public CCmdSyntaxException(string strMsg, Exception roInner)
            : base(strMsg, roInner)
        {
        }

        /// <summary>
        /// Create Exception object.
        /// </summary>
        /// <param name="nSkipStackFrame">Stack depth to skip. Use default when you want method name of caller of this function.</param>
        /// <remarks>Message LTFS60237E.</remarks>
        /// <returns>CCmdSyntaxException object.</returns>
        public static CCmdSyntaxException Create(Int32 nSkipStackFrame = 1)
        {
            StackFrame roSf = new StackFrame(nSkipStackFrame, true);

            // The message comes from the named resource entry, so its wording follows the resource
            // set in use rather than anything the caller supplies.
            string strMessage = MessageResources.LTFS60237E;

            CCmdSyntaxException roEx = new CCmdSyntaxException(strMessage);
            // As in CMgmtException.Create, one is added to skip this factory's own frame; with the
            // default 1, frame 2, the caller of Create, is recorded.
            roEx.SetDataByStackFrame(nSkipStackFrame + 1);

            return roEx;
        }

        /// <summary>
        /// Create Exception object for the failed syntax check.
        /// </summary>
        /// <param name="eCode">The syntax check that failed.</param>
        /// <param name="nSkipStackFrame">Stack depth to skip.</param>
        /// <remarks>Message LTFS60237E.</remarks>
        /// <returns>CCmdSyntaxException object.</returns>
        public static CCmdSyntaxException Create(ECmdLineMsgCode eCode, Int32 nSkipStackFrame = 1)
        {
            return Create(nSkipStackFrame + 1);
        }
    }
}
