/*
 * Gives a management console screen a managed connection to the service behind it, plus helpers
 * for posting requests and showing modal dialogs. The constructor creates the requester, attaches
 * the Load and FormClosed handlers, and then builds the designer timer. Load opens the requester
 * and starts the keep-alive timer, each tick re-arms it, and FormClosed stops it and closes the
 * requester. Requests go out through PostRequest, and RequestCallback hands each result first to
 * the On_MgmtResult_Receive hook and then to the caller's own delegate. The wait dialog and
 * CloseWaitForm share m_isWaitFormSuccess, which becomes the value ShowModalWaitForm returns.
 */
using System;
using System.Windows.Forms;

using LtfsMgmtLib.Base;
using LtfsMgmtLib.Requests;

namespace LtfsMgmtLib.Requester {
  public partial class CMgmtRequestForm : Form, IBase, ILogging {
    public CMgmtRequestForm( ) {
      //
      // For testing
      //
      m_roRequester = new CMgmtRequester();

      //
      // Required for Windows Form Designer support
      //
      LtfsMgmtRequestForm_InitializeComponent();
      InitializeComponent();
    }

    #region Common variables

    /// <summary>
    /// The field initializer runs before the constructor body, so Logger is usable by the tracing
    /// in LtfsMgmtRequestForm_InitializeComponent.
    /// </summary>
    private ILogger m_roLogger = new CMgmtRequestFormLogger();

    private CWaitForm1 m_roWaitForm;
    private CConfirmationForm1 m_roConfirmationForm;
    private CCompletionForm1 m_roCompletionForm;
    protected CMgmtRequester m_roRequester;

    #endregion

    #region Logging

    protected CBase m_roLogging = new CBase();

    public ILogger Logger {
      get {
        return m_roLogger;
      }

      set {
        m_roLogger = value;
      }
    }

    #endregion

    #region General parameter

    /// <summary>
    /// Starts false and is written only by CloseWaitForm.
    /// </summary>
    private bool m_isWaitFormSuccess = false;
    public bool IsWaitFormSuccess {
      get {
        return m_isWaitFormSuccess;
      }
    }

    #endregion

    #region Common method

    public virtual void HandleException( Exception roExc, int nSkipStackFrame = 0 ) {
      // The extra 1 counts this wrapper's own frame, so the frames skipped are measured from the
      // caller.
      CBase.HandleException(this.Logger, roExc, nSkipStackFrame + 1);
      MessageBox.Show(this, roExc.Message, LtfsMgmtRes.Properties.StringResources.ErrMsgBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    #endregion

    #region Form events

    protected delegate void DMgmtAsyncCallback(CMgmtRequest roRequestResult);

    protected virtual void LtfsMgmtRequestForm_InitializeComponent( ) {
      Logger.Trace_EnterFunction();

      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.On_LtfsMgmtRequestForm_Closed);
      this.Load += new System.EventHandler(this.On_LtfsMgmtRequestForm_Load);

      Logger.Trace_ExitFunction();
    }

    protected virtual void On_LtfsMgmtRequestForm_Load( object roSender, System.EventArgs roEventArgs ) {
      Logger.Trace_EnterFunction();

      Logger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60206I, this.Name);
      try {
        // The setting is read before Open. If reading it or opening fails, the catch shows the
        // error and the timer is never started.
        TimeSpan roKeepAliveInterval = (TimeSpan)CMgmtRequester.GetParameter(LtfsMgmtLib.Properties.InternalResources.REGVAL_RequesterKeepAliveInterval);

        m_roRequester.Open();

        // The interval converts to whole milliseconds, so 30 seconds gives 30000. A Windows Forms
        // timer rejects intervals below 1 with ArgumentOutOfRangeException, and that lands in the
        // catch below.
        m_roTimer.Interval = (int)roKeepAliveInterval.TotalMilliseconds;
        m_roTimer.Start();

        CBase.DefaultLogger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60005I, string.Format("Set keep alive timer. Interval={0}", roKeepAliveInterval.ToString()));
      }
      catch(Exception roExc) {
        HandleException(roExc);
      }

      Logger.Trace_ExitFunction();
    }

    protected virtual void On_LtfsMgmtRequestForm_Closed( object roSender, System.Windows.Forms.FormClosedEventArgs roEventArgs ) {
      Logger.Trace_EnterFunction();

      Logger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60207I, this.Name);
      // The timer is stopped before Close, so no keep-alive tick can reach a closed requester.
      // Failures here are only logged, without a message box, because the form is already closed.
      try {
        m_roTimer.Stop();
        m_roRequester.Close();
      }
      catch(Exception roExc) {
        string message = roExc.Message;
        CBase.HandleException(this.Logger, roExc);
      }
      Logger.Trace_ExitFunction();
    }

    /// <summary>
    /// Empty in the base class. RequestCallback calls it for every result, before the caller's
    /// delegate.
    /// </summary>
    protected virtual void On_MgmtResult_Receive( CMgmtRequest roRequestResult ) {
    }

    #endregion

    #region Common method

    protected void RequestCallback( IAsyncResult roAsyncResult ) {
      Logger.Trace_EnterFunction();
      try {
        // Any other IAsyncResult type throws InvalidCastException, which HandleException reports.
        CMgmtAsyncResult roMgmtAsyncResult = (CMgmtAsyncResult)roAsyncResult;
        On_MgmtResult_Receive(roMgmtAsyncResult.RequestState.RequestResult);

        // The delegate travels as the async state set by PostRequest. When no callback or a
        // non-matching object was passed, only the hook runs.
        DMgmtAsyncCallback dlgOptionalState = roMgmtAsyncResult.OptionalState as DMgmtAsyncCallback;
        if( !ReferenceEquals(dlgOptionalState, null) ) {
          dlgOptionalState(roMgmtAsyncResult.RequestState.RequestResult);
        }
      }
      catch(Exception roExc) {
        HandleException(roExc);
      }

      Logger.Trace_ExitFunction();
    }

    protected virtual void PostRequest( CMgmtRequest roRequest, DMgmtAsyncCallback dlgFormCallBack = null ) {
      Logger.Trace_EnterFunction("req={0}", roRequest.ToString());

      System.AsyncCallback roRequestCallback = new System.AsyncCallback(RequestCallback);
      // dlgFormCallBack is passed as the optional state, and RequestCallback later recovers it
      // from there.
      m_roRequester.PostRequest(roRequest, roRequestCallback, dlgFormCallBack, false);

      Logger.Trace_ExitFunction();
    }

    protected bool ShowModalConfirmationForm( CConfirmationFormState roConfirmationFormState ) {
      Logger.Trace_EnterFunction();

      //
      // Cleaning up a form after it has finished being used
      //
      if( !ReferenceEquals(m_roConfirmationForm, null) ) {
        // Disposes a dialog left over from an earlier call before the field is replaced, so its
        // handle is released.
        m_roConfirmationForm.Dispose();
      }

      //
      // Force state invalidation
      //
      m_roConfirmationForm = new CConfirmationForm1(roConfirmationFormState);
      DialogResult result = m_roConfirmationForm.ShowDialog();

      m_roConfirmationForm.Dispose();
      m_roConfirmationForm = null;

      Logger.Trace_ExitFunction("result={0}", result.ToString());
      // Closing the dialog any other way, for example through Cancel or the close box, counts as
      // declined.
      return result == DialogResult.OK;
    }

    protected void ShowModalCompletionForm( CCompletionFormState roCompletionFormState ) {
      Logger.Trace_EnterFunction();

      //
      // Cleaning up a form after it has finished being used
      //
      if( !ReferenceEquals(m_roCompletionForm, null) ) {
        m_roCompletionForm.Dispose();
      }

      //
      // Force state invalidation
      //
      m_roCompletionForm = new CCompletionForm1(roCompletionFormState);
      this.m_roCompletionForm.ShowDialog();

      m_roCompletionForm.Dispose();
      m_roCompletionForm = null;

      Logger.Trace_ExitFunction();
    }

    protected bool ShowModalWaitForm( CWaitFormState roWaitFormState ) {
      //
      // Cleaning up a form after it has finished being used
      //
      if( !ReferenceEquals(m_roWaitForm, null) ) {
        m_roWaitForm.Dispose();
      }

      //
      // Force state invalidation
      //
      m_roWaitForm = new CWaitForm1(roWaitFormState);
      m_isWaitFormSuccess = false;      // an earlier wait's result does not carry over
      m_roWaitForm.ShowDialog();

      m_roWaitForm.Dispose();
      m_roWaitForm = null;

      // Returns what CloseWaitForm stored while this dialog was open, false when it was closed otherwise.
      return m_isWaitFormSuccess;
    }

    protected void CloseWaitForm( bool isWaitFormSuccess = true ) {
      Logger.Trace_EnterFunction("issuccess={0}", isWaitFormSuccess);

      //
      // If the dialog does not exist, ignore the close request
      //
      if( !ReferenceEquals(m_roWaitForm, null) && !m_roWaitForm.IsDisposed) {
        m_roWaitForm.Close();
      }

      // The flag is stored even when no dialog was open.
      m_isWaitFormSuccess = isWaitFormSuccess;
      Logger.Trace_ExitFunction();
    }

    protected void SetWaitFormState( CWaitFormState roWaitFormState ) {
      Logger.Trace_EnterFunction();

      // When no wait dialog is open, the new state is dropped.
      if( !ReferenceEquals(m_roWaitForm, null) )
      {
        m_roWaitForm.FormState = roWaitFormState;
      }

      Logger.Trace_ExitFunction();
    }

    protected CWaitFormState GetWaitFormState( ) {
      Logger.Trace_EnterFunction();

      // Without an open dialog, callers get a new empty state rather than null.
      CWaitFormState roWaitFormState = ReferenceEquals(m_roWaitForm, null) ? 
        new CWaitFormState("", "", "") : 
        m_roWaitForm.FormState;

      Logger.Trace_ExitFunction();

      return roWaitFormState;
    }

    #endregion

    #region Private method

    private void On_Timer_Tick( object sender, EventArgs e ) {
      Logger.Trace_EnterFunction();

      try {
        // Stopping first keeps ticks from piling up while a slow keep-alive call runs.
        m_roTimer.Stop();

        m_roRequester.IsKeepAliveTokenSync(true);
        m_roRequester.KeepAlive();

        // The interval is read again on every tick, so a changed setting takes effect without
        // reopening the form. It is reassigned and logged only when the value differs.
        TimeSpan roKeepAliveInterval = (TimeSpan)CMgmtRequester.GetParameter(LtfsMgmtLib.Properties.InternalResources.REGVAL_RequesterKeepAliveInterval);
        if( m_roTimer.Interval != (int)roKeepAliveInterval.TotalMilliseconds ) {
          m_roTimer.Interval = (int)roKeepAliveInterval.TotalMilliseconds;
          CBase.DefaultLogger.LogMessage(LtfsMgmtRes.Properties.MessageResources.LTFS60005I, string.Format("Set keep alive timer. Interval={0}", roKeepAliveInterval.ToString()));
        }

        m_roTimer.Start();
      }

      catch(Exception roExc) {
        // The timer is not restarted here, so keep-alives stop after the first failure.
        HandleException(roExc);

        //
        // If the message dialog is open, force it to close
        //
        if( !ReferenceEquals(m_roWaitForm, null) ) {
          // Passing false makes a pending ShowModalWaitForm return false.
          CloseWaitForm(false);
        }
      }

      Logger.Trace_ExitFunction();
    }

    #endregion
  }
}
