/*
 * Lets the user pick a rollback point for a drive and then either roll back to it or cancel the
 * rollback. On load the form asks for confirmation, posts a prepare request and blocks on a wait
 * form. The prepare request's progress callback fills the binding source behind the grid with
 * rollback points. Selecting exactly one row stores that point, and OK confirms it, posts a
 * perform request and shows wait and completion forms. Cancel, or an empty point list on load,
 * posts a cancel request. Each progress callback updates the shared wait form's status and closes
 * the form on DONE or on error.
 */
using System;
using System.Windows.Forms;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Requests;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtLib.Requester;

namespace LtfsGuiRollback {
    //--------------------------------------------------------------------------
    //	Rollback point form
    //--------------------------------------------------------------------------
    public partial class CRollbackForm : CMgmtRequestForm {
        /// <summary>
        /// Drive letter copied into every request this form posts.
        /// </summary>
        private string m_strDriveLetter;
        /// <summary>
        /// When true, load adds three fixed sample points instead of posting a prepare request, and
        /// CancelRollback also shows a completion form.
        /// </summary>
        private bool m_flgUseFake;
        /// <summary>
        /// Set by the prepare callback when no rollback points came back; the load handler reads it
        /// and clears it so that only one cancel request is posted.
        /// </summary>
        private bool m_flgNeedCancelRollback;
        /// <summary>
        /// Rebuilt from the grid cells on each single-row selection; OK uses it for the dialog
        /// texts and for the generation sent in the perform request.
        /// </summary>
        private CRollbackPoint m_roSelectedRollbackPoint;

        /// <summary>
        /// InitializeComponent must run before AdjustComponent, because AdjustComponent sets the
        /// font of a label that it creates.
        /// </summary>
        public CRollbackForm(string strDriveLetter) {
            InitializeComponent();
            AdjustComponent();

            m_strDriveLetter = strDriveLetter;
        }

        /// <summary>
        /// Progress callback for the perform request. ThrowIfError comes first so a failed request
        /// goes to the catch block, which reports it and closes the wait form with false. DONE
        /// closes it with true, two progress stages update its status text, and other stages are
        /// ignored.
        /// </summary>
        protected void On_PerformRollbackRequest_Progress(CMgmtRequest roRequestResult) {
            try {
                roRequestResult.ThrowIfError();

                // The current wait state is fetched, its status field changed, and the state
                // passed back through SetWaitFormState.
                CWaitFormState roWaitState = GetWaitFormState();
                switch (roRequestResult.Progress) {
                    case CMgmtRequest.EProgress.DONE:
                        CloseWaitForm(true);
                        break;
                    case CMgmtRequest.EProgress.ROLLBACK_ROLLINGBACK:
                        roWaitState.StatusField = LtfsMgmtRes.Properties.StringResources.formWait_Rollback_Rollingback_Status;
                        SetWaitFormState(roWaitState);
                        break;
                    case CMgmtRequest.EProgress.MEDIUM_MOUNTING:
                        roWaitState.StatusField = LtfsMgmtRes.Properties.StringResources.formWait_Mounting_Status;
                        SetWaitFormState(roWaitState);
                        break;
                    default:
                        break;
                }
            } catch (Exception exp) {
                HandleException(exp);
                CloseWaitForm(false);
            }
        }

        /// <summary>
        /// Progress callback for the cancel request; it works like the perform callback but only
        /// shows a status for the mounting stage.
        /// </summary>
        protected void On_CancelRollbackRequest_Progress(CMgmtRequest roRequestResult) {
            try {
                roRequestResult.ThrowIfError();

                CWaitFormState roWaitState = GetWaitFormState();
                switch (roRequestResult.Progress) {
                    case CMgmtRequest.EProgress.DONE:
                        CloseWaitForm(true);
                        break;
                    case CMgmtRequest.EProgress.MEDIUM_MOUNTING:
                        roWaitState.StatusField = LtfsMgmtRes.Properties.StringResources.formWait_Mounting_Status;
                        SetWaitFormState(roWaitState);
                        break;
                    default:
                        break;
                }
            } catch (Exception exp) {
                HandleException(exp);
                CloseWaitForm(false);
            }
        }

        /// <summary>
        /// Progress callback for the prepare request. The cast holds because the load handler
        /// registers this callback only with a CPrepareRollbackRequest.
        /// </summary>
        protected void On_PrepareRollabackRequest_Progress(CMgmtRequest roRequestResult) {
            try {
                roRequestResult.ThrowIfError();
                CPrepareRollbackRequest request = (CPrepareRollbackRequest)roRequestResult;

                CWaitFormState roWaitState = GetWaitFormState();
                switch (roRequestResult.Progress) {
                    case CMgmtRequest.EProgress.DONE:
                        // Clearing before adding keeps rows from piling up if DONE is reported
                        // more than once.
                        m_roRollbackPointBindingSource.Clear();
                        int cnt = request.RollbackPointList.Count;
                        // With zero points the flag is set and an exception is thrown, so the
                        // catch block reports the message built from the drive letter and closes
                        // the wait form with false.
                        if (cnt < 1) {
                            m_flgNeedCancelRollback = true;
                            throw (new CMgmtException(string.Format(LtfsMgmtRes.Properties.MessageResources.LTFS60088I, m_strDriveLetter)));
                        }
                        // Rows appear in list order; the grid columns bind to the Generation and
                        // DateTime properties of each point.
                        foreach (CRollbackPoint item in request.RollbackPointList) {
                            m_roRollbackPointBindingSource.Add(item);
                        }
                        CloseWaitForm(true);
                        break;
                    case CMgmtRequest.EProgress.MEDIUM_UNMOUNTING:
                        roWaitState.StatusField = LtfsMgmtRes.Properties.StringResources.formWait_Unmounting_Status;
                        SetWaitFormState(roWaitState);
                        break;
                    case CMgmtRequest.EProgress.ROLLBACK_RETRIEVING:
                        roWaitState.StatusField = LtfsMgmtRes.Properties.StringResources.formWait_Rollback_Retrieving_Status;
                        SetWaitFormState(roWaitState);
                        break;
                    default:
                        break;
                }
            } catch (Exception exp) {
                HandleException(exp);
                CloseWaitForm(false);
            }
        }

        /// <summary>
        /// result becomes false if any step is declined or fails, and then the form closes, first
        /// posting a cancel request if the prepare step asked for one.
        /// </summary>
        private void On_RollbackForm_Load(object sender, EventArgs e) {
            bool result = false;

            try {
                // Opening confirmation
                result = ShowModalConfirmationForm(new CConfirmationFormState(
                                              LtfsMgmtRes.Properties.StringResources.formConfirm_Rollback_Title,
                                              LtfsMgmtRes.Properties.StringResources.formConfirm_RollbackUnmount_Text,
                                              null, null));
                // Declining the first confirmation leaves the flag unset, so the form closes
                // without posting a cancel request.
                if (result) {
                    // Load rollback points
                    if (m_flgUseFake) {
                        m_roRollbackPointBindingSource.Add(new CRollbackPoint(1, "2011-06-29 11:43:09"));
                        m_roRollbackPointBindingSource.Add(new CRollbackPoint(2, "2011-06-30 19:25:54"));
                        m_roRollbackPointBindingSource.Add(new CRollbackPoint(3, "2011-06-30 19:26:59"));
                    } else {
                        CPrepareRollbackRequest MgmtRequest = new CPrepareRollbackRequest();
                        MgmtRequest.DriveLetter = m_strDriveLetter;
                        // The request is posted before the modal wait form opens, because only the
                        // progress callback closes that form.
                        PostRequest(MgmtRequest, On_PrepareRollabackRequest_Progress);
                        result = ShowModalWaitForm(new CWaitFormState(
                                                LtfsMgmtRes.Properties.StringResources.formWait_Rollback_Retrieving_Titile,
                                                LtfsMgmtRes.Properties.StringResources.formWait_Rollback_Retrieving_Text,
                                                ""));
                    }
                }
            } catch (Exception exp) {
                result = false;
                HandleException(exp);
            }
            if (!result) {
                // Cancel rollback.
                if (m_flgNeedCancelRollback) {
                    // The flag is cleared before the call so a later pass cannot post a second
                    // cancel request.
                    m_flgNeedCancelRollback = false;
                    CancelRollback();
                }

                // Close form
                Close();
            }
        }

        /// <summary>
        /// OK is enabled only while exactly one row is selected, so m_roSelectedRollbackPoint is
        /// set here. The checkbox state is read before any dialog opens.
        /// </summary>
        private void On_OKButton_Click(object sender, EventArgs e) {
            bool result = false;
            try {
                bool flgErase = m_roCheckBox1.Checked;

                // Ending confirmation
                result = ShowModalConfirmationForm(new CConfirmationFormState(
                                        LtfsMgmtRes.Properties.StringResources.formConfirm_Rollback_Title,
                                        string.Format(LtfsMgmtRes.Properties.StringResources.formConfirm_RollbackStart_Text, 
                                                        m_roSelectedRollbackPoint.Generation,
                                                        m_roSelectedRollbackPoint.DateTime),
                                        null, null));
                if (result) {
                    CPerformRollbackRequest MgmtRequest = new CPerformRollbackRequest();
                    MgmtRequest.DriveLetter = m_strDriveLetter;
                    MgmtRequest.EraseRecentGenerations = flgErase;
                    MgmtRequest.Generation = m_roSelectedRollbackPoint.Generation;
                    PostRequest(MgmtRequest, On_PerformRollbackRequest_Progress);

                    // The form is hidden while the modal wait form runs the rollback.
                    Visible = false;
                    result = ShowModalWaitForm(new CWaitFormState(
                                            LtfsMgmtRes.Properties.StringResources.formWait_Rollback_Rollingback_Title, 
                                            string.Format(LtfsMgmtRes.Properties.StringResources.formWait_Rollback_Rollingback_Text, 
                                                        m_roSelectedRollbackPoint.Generation,
                                                        m_roSelectedRollbackPoint.DateTime),
                                            ""));
                    // The completion form appears only when the wait form returns true, but the
                    // form closes either way once a rollback was posted. Declining the start
                    // confirmation leaves the form open so another point can be picked.
                    if (result) {
                        ShowModalCompletionForm(new CCompletionFormState(
                                                LtfsMgmtRes.Properties.StringResources.formComplete_Rollback_Title,
                                                string.Format(LtfsMgmtRes.Properties.StringResources.formComplete_Rollback_Text,
                                                                m_roSelectedRollbackPoint.Generation,
                                                                m_roSelectedRollbackPoint.DateTime),
                                                null, "", ""));
                    }
                    Close();
                }
            } catch (Exception exp) {
                result = false;
                HandleException(exp);
            }
        }

        // Wrappwr function
        private void On_CancelButton_Click(object sender, EventArgs e) {
            // The form's CancelButton property points at this button, so Esc also lands here.
            // CancelRollback catches its own exceptions, so Close still runs if the cancel fails.
            CancelRollback();

            // Close form
            Close();
        }

        /// <summary>
        /// Posts a cancel request for the drive and blocks on a wait form until
        /// On_CancelRollbackRequest_Progress closes it.
        /// </summary>
        private void CancelRollback() {
            try {
                CCancelRollbackRequest MgmtRequest = new CCancelRollbackRequest();
                MgmtRequest.DriveLetter = m_strDriveLetter;
                PostRequest(MgmtRequest, On_CancelRollbackRequest_Progress);

                bool result = ShowModalWaitForm(new CWaitFormState(
                                        LtfsMgmtRes.Properties.StringResources.formWait_Rollback_Canceling_Titile, 
                                        LtfsMgmtRes.Properties.StringResources.formWait_Rollback_Canceling_Text, 
                                        ""));
                if (m_flgUseFake) {
                    Visible = false;
                    ShowModalCompletionForm(new CCompletionFormState(
                                            LtfsMgmtRes.Properties.StringResources.formComplete_Rollback_Title,
 													string.Format(LtfsMgmtRes.Properties.StringResources.formComplete_Rollback_Text,
                                                                    m_roSelectedRollbackPoint.Generation,
                                                                    m_roSelectedRollbackPoint.DateTime),
                                            null, "", ""));
                }
            } catch (Exception exp) {
                HandleException(exp);
            }
        }

        // Enable "OK" button
        private void On_DataGridView1_SelectionChange(object sender, EventArgs e) {
            // MultiSelect is off and FullRowSelect is on, so one selected row means one chosen
            // point; with no selection OK is disabled.
            if (m_roDataGridView1.SelectedRows.Count == 1) {
                m_roOKButton.Enabled = true;

                // Get generation number and date of selected row.
                int rowIndex = m_roDataGridView1.SelectedRows[0].Index;
                // Column 0 holds Generation and column 1 holds DateTime, in the order the designer
                // adds them; a row showing 2 gives CRollbackPoint(2, that row's date text).
                Int32 generation = Convert.ToInt32(m_roDataGridView1[0, rowIndex].Value);
                string strDateTime = m_roDataGridView1[1, rowIndex].Value.ToString();

                // Store rollback generation and date of selected row.
                m_roSelectedRollbackPoint = new CRollbackPoint(generation, strDateTime);
            } else {
                m_roOKButton.Enabled = false;
            }
        }

        // Adjust component
        private void AdjustComponent() {
            // A 12-point bold font in the system dialog font's family, used for the heading label.
            System.Drawing.Font fnt = new System.Drawing.Font(System.Drawing.SystemFonts.DialogFont.Name, 12, System.Drawing.FontStyle.Bold);
            m_roLabel1.Font = fnt;
        }
    }
}
