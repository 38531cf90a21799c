using System.Drawing;
using System.Windows.Forms;

namespace LtfsMgmtLib.Requester {
  /// <summary>
  /// Wait dialog: the title, message and status of a CWaitFormState, and no buttons. Only its
  /// owner closes it, through CMgmtRequestForm.CloseWaitForm.
  /// </summary>
  public class CWaitForm1 : Form {
    private Label m_roMessageLabel = new Label();
    private Label m_roStatusLabel = new Label();
    private CWaitFormState m_roFormState;

    public CWaitForm1( CWaitFormState roFormState ) {
      m_roMessageLabel.SetBounds(12, 12, 400, 40);
      m_roStatusLabel.SetBounds(12, 60, 400, 40);
      this.Controls.Add(m_roMessageLabel);
      this.Controls.Add(m_roStatusLabel);
      this.ClientSize = new Size(424, 112);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.ControlBox = false;
      this.StartPosition = FormStartPosition.CenterScreen;
      FormState = roFormState;
    }

    /// <summary>
    /// (RW) Shown state; setting it redraws the dialog.
    /// </summary>
    public CWaitFormState FormState {
      get {
        return m_roFormState;
      }

      set {
        m_roFormState = value;
        this.Text = value.FormTitle;
        m_roMessageLabel.Text = value.MesssageField;
        m_roStatusLabel.Text = value.StatusField;
      }
    }
  }
}
