/*
 * Gives each object a replaceable logger, starting as CLogger.DefaultLogger, and a shared
 * exception logger that writes the caller, the message, each stack-trace line and the chain of
 * inner exceptions as resource messages. The instance HandleException passes its own Logger to the
 * static one and adds one frame to skip, so the logged caller is whoever called the instance
 * method.
 */
using System;
using System.Diagnostics;
using RES_MSG = LtfsMgmtRes.Properties.MessageResources;

namespace LtfsMgmtLib.Base {
    /// <summary>
    /// Base class for Ltfs Management library.
    /// 
    /// Created: 2014/10/09
    /// </summary>
    public class CBase : IBase
                       , ILogging
    {
        /// <summary>
        /// Logger instance.
        /// </summary>
        private ILogger m_roLogger = CLogger.DefaultLogger;
        /// <summary>
        /// Default logger.
        /// </summary>
        public static ILogger DefaultLogger
        { get { return CLogger.DefaultLogger; } }

        /// <summary>
        /// Logger instance.
        /// </summary>
        public ILogger Logger { get { return m_roLogger; } set { m_roLogger = value; } }

        /// <summary>
        /// Common exception handler (static).
        /// </summary>
        /// <param name="roLogger">logger</param>
        /// <param name="roExc">exception</param>
        /// <param name="nSkipStackFrame">stack frames to skip</param>
        public static void HandleException( ILogger roLogger
                                          , Exception roExc
                                          , int nSkipStackFrame = 0 )
        {
            // Frame 0 is this method, so adding one skips it plus nSkipStackFrame frames; called
            // through the instance method with 0, this becomes 2, the instance method's caller.
            StackFrame oCaller = new StackFrame( nSkipStackFrame + 1, true );
            string strCallerName
                = CLogger.MakePrefix( oCaller
                                    , RES_MSG.TRACE_PREFIX
                                    , RES_MSG.TRACE_PREFIX_FULL );
            roLogger.LogMessage( RES_MSG.LTFS60223E // exception
                               , roExc.GetType().Name
                               , strCallerName
                               , roExc.TargetSite );
            roLogger.LogMessage( RES_MSG.LTFS60224E
                               , roExc.GetType().Name
                               , roExc.Message );
            // Each non-empty line of the trace is logged trimmed, with its zero-based index and
            // the outer exception's type name.
            string[] astrStackFrames
                = roExc.StackTrace.Split( new string[]{ System.Environment.NewLine }
                                        , StringSplitOptions.RemoveEmptyEntries );
            for ( int i = 0; i < astrStackFrames.Length; i ++ ) {
                roLogger.LogMessage( RES_MSG.LTFS60225I
                                   , roExc.GetType().Name
                                   , i, astrStackFrames[i].Trim() );
            }
            // Post-incremented when logged, so the first inner exception gets index 0.
            int InnerExceptionCount = 0;
            for ( Exception roInnerExc = roExc.InnerException
                           ; (!object.ReferenceEquals( roInnerExc, null ))
                           ; roInnerExc = roInnerExc.InnerException ) {
                // The outer exception's type name is logged with each inner one so the lines can
                // be grouped.
                roLogger.LogMessage( RES_MSG.LTFS60226I
                                   , roExc.GetType().Name
                                   , InnerExceptionCount++
                                   , roInnerExc.GetType().Name );
                // After the 21st inner exception (index 20) the count is 21, so at most 21 are
                // logged before returning.
                if ( 20 < InnerExceptionCount )
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Common exception handler (member).
        /// </summary>
        /// <param name="roExc">exception</param>
        /// <param name="nSkipStackFrame">stack frames to skip</param>
        public virtual void HandleException( Exception roExc
                                           , int nSkipStackFrame = 0 )
        {
            // The extra frame accounts for this wrapper.
            HandleException( this.Logger
                           , roExc
                           , nSkipStackFrame + 1 );
        }
    }
}
