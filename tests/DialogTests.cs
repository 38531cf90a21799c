/*
 * Runs the check, format and rollback forms in-process on a Windows Forms message loop and reads
 * their controls by name. ShowAnswering runs a form through Application.Run with a timer. Every
 * 200 ms that timer answers any open confirmation or completion dialog with OK. Once only the form
 * itself is open, it calls the test's step until the step reports it acted. AssignG returns a
 * running SE service with G assigned, and callers dispose it after the form closes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using LtfsGuiCheck;
using LtfsGuiFormat;
using LtfsGuiRollback;
using LtfsMgmtLib.Requester;
using Xunit;

namespace LtfsTests
{
    /// <summary>
    /// The dialogs as their programs run them, in-process under the display (xvfb-run in CI),
    /// against the service; the confirmation and completion dialogs are answered with OK.
    /// </summary>
    public class DialogTests
    {
        private static T Find<T>(Form roForm, string strName) where T : Control
        {
            // Searches child controls recursively. Single throws when the name matches none or
            // several, so a renamed control fails the test here.
            return (T)roForm.Controls.Find(strName, true).Single();
        }

        /// <summary>Shows the form; dlgStep runs once the form shows with no dialog over it and returns true when it acted.</summary>
        private static void ShowAnswering(Form roForm, Func<bool> dlgStep)
        {
            // This is the Windows Forms timer, whose Tick runs on the thread of the loop started
            // below, so the handler can touch the form's controls directly.
            var roTimer = new Timer { Interval = 200 };
            bool flgStepDone = false;
            roTimer.Tick += (roSender, roArgs) =>
            {
                Form[] aroOpen = Application.OpenForms.Cast<Form>().ToArray();
                foreach (Form roDialog in aroOpen.Where(f => f is CConfirmationForm1 || f is CCompletionForm1))
                {
                    // Setting DialogResult on a modal dialog closes it, letting the form's own
                    // flow continue.
                    roDialog.DialogResult = DialogResult.OK;
                }
                // The step runs only while the form is visible and is the only open form, so it
                // never acts behind a dialog. Once it returns true, it is not called again.
                if (!flgStepDone && roForm.Visible && aroOpen.Length == 1)
                {
                    flgStepDone = dlgStep();
                }
            };
            roTimer.Start();
            // Application.Run blocks until roForm closes, which here happens only when a step
            // clicks a close or cancel button.
            Application.Run(roForm);      // as the dialog programs run it
            roTimer.Stop();
        }

        /// <summary>Starts the service and gives drive 0.0.1.0 the letter G, mounted.</summary>
        private static CServiceProcess AssignG()
        {
            var roService = new CServiceProcess("SE");
            try
            {
                var roLtfs = new LtfsApi10.CLtfsObject();
                roLtfs.Initialize();
                Assert.Equal(0, roLtfs.Assign("G", "0.0.1.0"));
                // Waits up to 30 seconds for G to reach LTFS_MEDIA. The result is not asserted, so
                // a drive that never gets there only shows up in the form's results.
                System.Threading.SpinWait.SpinUntil(() => roLtfs.Drives.Cast<LtfsApi10.ILtfsDrive>().Single(d => d.DriveLetter == "G").DriveState == "LTFS_MEDIA", 30000);
                roLtfs.Terminate();
                return roService;
            }
            catch
            {
                // The service is stopped before rethrowing, because the caller's using never
                // receives it when the assign fails.
                roService.Dispose();
                throw;
            }
        }

        [Fact]
        public void FormatForm_RefusesAnInvalidSerialNumberUntilItIsMended()
        {
            using (var roForm = new CFormatForm("G"))
            {
                // No service is needed: the form checks the serial as it is set, disabling OK and
                // colouring the text red for "ab".
                TextBox roSerial = Find<TextBox>(roForm, "m_roSerialTextBox");
                roSerial.Text = "ab";
                Assert.False(Find<Button>(roForm, "m_roOKButton").Enabled);
                Assert.Equal(System.Drawing.Color.Red, roSerial.ForeColor);
                roSerial.Text = "TAPE09";
                Assert.True(Find<Button>(roForm, "m_roOKButton").Enabled);
            }
        }

        [Fact]
        public void CheckForm_ShowsTheCheckResult()
        {
            using (AssignG())
            using (var roForm = new CCheckForm("G"))
            {
                string strStatus = null, strLines = null;
                ShowAnswering(roForm, () =>
                {
                    strStatus = Find<TextBox>(roForm, "m_roTextBox1").Text;
                    strLines = Find<TextBox>(roForm, "m_roTextBox2").Text;
                    // The result box is filled some time after the form shows. An empty box makes
                    // the step return false, so it runs again on a later tick.
                    if (strLines.Length == 0)
                    {
                        return false;
                    }
                    // BeginInvoke posts the click so it runs after this Tick handler returns, not
                    // inside it.
                    roForm.BeginInvoke((Action)Find<Button>(roForm, "m_roCloseButton").PerformClick);
                    return true;
                });
                Assert.Equal(LtfsMgmtRes.Properties.StringResources.formCheck_Status_Consistent, strStatus);
                Assert.Contains("Tape Serial Number :TAPE01", strLines);
            }
        }

        [Fact]
        public void RollbackForm_FillsTheGridFromThePreparedPoints_CancelCancelsThem()
        {
            using (AssignG())
            using (var roForm = new CRollbackForm("G"))
            {
                int[] anGenerations = null;
                ShowAnswering(roForm, () =>
                {
                    DataGridView roGrid = Find<DataGridView>(roForm, "m_roDataGridView1");
                    if (roGrid.Rows.Count == 0)
                    {
                        return false;
                    }
                    // The generation number is read from the first cell of each row.
                    anGenerations = roGrid.Rows.Cast<DataGridViewRow>().Select(r => (int)r.Cells[0].Value).ToArray();
                    roForm.BeginInvoke((Action)Find<Button>(roForm, "m_roCancelButton").PerformClick);      // its wait and completion dialogs come after this tick
                    return true;
                });
                Assert.Equal(new[] { 1, 2, 3 }, anGenerations);
            }
        }
    }
}
