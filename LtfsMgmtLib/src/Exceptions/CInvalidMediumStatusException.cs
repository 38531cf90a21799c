/*
 * Builds the exception used when a tape medium's state blocks a requested operation. Callers
 * normally use the static Create method, not the constructors. Create formats a resource message
 * from the operation name and the drive letter, attaches the calling code location and the device
 * details as data, and returns the instance to be thrown. The constructors only pass their
 * arguments to CMgmtException, so instances built with them carry neither record.
 */
using System;
using System.Runtime.Serialization;

using LtfsMgmtRes.Properties;
using LtfsMgmtLib.Base;


namespace LtfsMgmtLib.Exceptions
{
    /// <summary>
    /// Exception class used for an invalid medium state.
    /// </summary>
    public class CInvalidMediumStatusException : CMgmtException
    {
        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public CInvalidMediumStatusException()
        { }

        /// <summary>
        /// Constructor with exception message.
        /// </summary>
        /// <param name="strMsg">Exception message</param>
        public CInvalidMediumStatusException(String strMsg)
            : base(strMsg)
        { }

        /// <summary>
        /// Protected constructor.  For serialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected CInvalidMediumStatusException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Constructor with exception message and inner exception.
        /// </summary>
        /// <param name="strMsg">Exception message</param>
        /// <param name="roInner">Inner exception</param>
        public CInvalidMediumStatusException(String strMsg, Exception roInner)
            : base(strMsg, roInner)
        { }

        #endregion

        #region Static method

        /// <summary>
        /// Create an instance of the exception class, using the device
        /// information object.  Set required message and add data.
        /// </summary>
        /// <param name="roDevInf">LTFS device information object.</param>
        /// <param name="strOperation">The operation that caused this exception.</param>
        /// <param name="nSkipStackFrame">
        /// Number of frames to skip.
        /// 1: constructor, 2: Caller(default).
        /// (in some cases means to this method.)
        /// </param>
        /// <returns>Created instance.</returns>
        public static CInvalidMediumStatusException Create(
            CLtfsDeviceInfo roDevInf,
            String strOperation,
            int nSkipStackFrame = 1)
        {
            // usually means the caller of this method
            System.Diagnostics.StackFrame roStackFrame
                = new System.Diagnostics.StackFrame(nSkipStackFrame, true);

            // The operation name is the first format argument and the drive letter the second, so
            // the resource text's placeholders must follow that order; a null roDevInf fails here
            // with a NullReferenceException before any exception object exists.
            String strMsg = String.Format(
                MessageResources.LTFS60233E,
                strOperation, roDevInf.DriveLetter);

            // Only the formatted message is kept; Create never wraps an inner exception.
            CInvalidMediumStatusException roExp
                = new CInvalidMediumStatusException(strMsg);
            // The count is raised by one for the extra frame that Create itself puts between its
            // caller and this call; with the default of 1, the value passed is 2.
            roExp.SetDataByStackFrame(nSkipStackFrame + 1);	    // Caller of this method
            // Only this exception type attaches device details; the configuration exception
            // records the code location alone.
            roExp.SetDataByDeviceInfo(roDevInf);

            // The instance is returned, not thrown, so the caller must throw it, as in throw
            // CInvalidMediumStatusException.Create(info, op).
            return (roExp);
        }

        #endregion
    }
}
