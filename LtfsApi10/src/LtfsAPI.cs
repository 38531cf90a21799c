using System;

using LtfsMgmtLib.Requests;

namespace LtfsApi10
{
    #region Delegate type event object and data handler type declaration

    /// <summary>
    /// Command data event arguments for event handler
    /// </summary>
    public class CProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Command data that shows how management process is doing
        /// </summary>
        protected CMgmtRequest m_roMgmtProgress;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="roMgmtProgress">command data that shows how management process is doing</param>
        public CProgressEventArgs(CMgmtRequest roMgmtProgress)
        {
            m_roMgmtProgress = roMgmtProgress;
        }

        /// <summary>
        /// Command data that shows how management process is doing
        /// </summary>
        public CMgmtRequest MgmtProgress
        {
            get
            {
                return m_roMgmtProgress;
            }
        }
    }

    /// <summary>
    /// Delegate type declaration for event handler
    /// </summary>
    /// <param name="roSender">Sender object. User can get a reference to the object which raised the event.</param>
    /// <param name="roEventArgs">Command data event arguments for event handler.</param>
    public delegate void DProgressEventHandler(Object roSender, CProgressEventArgs roEventArgs);

    #endregion
}
