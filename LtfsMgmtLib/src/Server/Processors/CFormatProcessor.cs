/*
 * Formats the medium in a drive. It unmounts the medium, gets the format argument and formats
 * using the request's options, then either ejects or remounts depending on EjectAfterFormat,
 * reporting each step through PostProgress. The drive must be in one of three LTFS states, and
 * results are stored on the request.
 */
using System;

namespace LtfsMgmtLib.Server.Processors
{
    class CFormatProcessor : CSeMgmtProcessor
    {
        /// <summary>
        /// Hides the base Request with a cast, which throws InvalidCastException if the base
        /// request is not a CFormatRequest.
        /// </summary>
        new public LtfsMgmtLib.Requests.CFormatRequest Request
        {
            get
            {
                return (LtfsMgmtLib.Requests.CFormatRequest)base.Request;
            }
        }

        override public LtfsMgmtLib.Base.EDriveState[] ValidDriveStates
        {
            get
            {
                // A new array is built on every call, so callers cannot change the set seen by
                // others.
                return new LtfsMgmtLib.Base.EDriveState[] { 
                    LtfsMgmtLib.Base.EDriveState.LTFS_MEDIA,
                    LtfsMgmtLib.Base.EDriveState.LTFS_INCONSISTENT,
                    LtfsMgmtLib.Base.EDriveState.LTFS_UNFORMATTED
                };
            }
        }

        override public string OperationName
        {
            get { return LtfsMgmtRes.Properties.StringResources.operationFormat; }
        }

        static public CMgmtProcessor Create() { return new CFormatProcessor(); }

        protected override void MainProcess()
        {
            Exception exFormat = null;
            Exception exMount = null;

            PostProgress(LtfsMgmtLib.Requests.CMgmtRequest.EProgress.MEDIUM_UNMOUNTING);
            // This sits outside both try blocks, so an unmount failure ends the process before any
            // format, eject or mount.
            m_roLtfsSeDevice.UnmountMediumForFormat();
            PostProgress(LtfsMgmtLib.Requests.CMgmtRequest.EProgress.MEDIUM_UNMOUNTED);

            try
            {
                // The format argument and results go onto the request object rather than into a
                // return value.
                Request.FormatArg = m_roLtfsSeDevice.GetFormatArg(Request.FormatOptions);
                PostProgress(LtfsMgmtLib.Requests.CMgmtRequest.EProgress.FORMAT_FORMATTING);
                Request.ResultList = m_roLtfsSeDevice.Format(Request.FormatOptions);
                PostProgress(LtfsMgmtLib.Requests.CMgmtRequest.EProgress.FORMAT_FORMATTED);
            }
            catch (Exception e)
            {
                HandleException(e);
                exFormat = e;
            }

            // Runs even after a failed format, so the medium is still ejected or remounted.
            try
            {
                if (Request.FormatOptions.EjectAfterFormat)
                {
                    PostProgress(LtfsMgmtLib.Requests.CMgmtRequest.EProgress.MEDIUM_EJECTING);
                    m_roLtfsSeDevice.EjectMedium();
                    PostProgress(LtfsMgmtLib.Requests.CMgmtRequest.EProgress.MEDIUM_EJECTED);
                }
                else
                {
                    PostProgress(LtfsMgmtLib.Requests.CMgmtRequest.EProgress.MEDIUM_MOUNTING);
                    m_roLtfsSeDevice.MountMedium();
                    PostProgress(LtfsMgmtLib.Requests.CMgmtRequest.EProgress.MEDIUM_MOUNTED);
                }
            }
            catch (Exception e)
            {
                HandleException(e);
                exMount = e;
            }

            if (false == ReferenceEquals(exFormat, null))
            {
                // The format error takes precedence, so an eject or mount error is rethrown only
                // when formatting succeeded. Rethrowing with throw exFormat resets the stack trace
                // to this line.
                throw exFormat;
            }

            if (false == ReferenceEquals(exMount, null))
            {
                throw exMount;
            }
        }
    }
}
