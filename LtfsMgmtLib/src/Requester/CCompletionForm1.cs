/*
 * Builds a fixed-size completion dialog in code from a CCompletionFormState, with an icon, a
 * message label, a scrollable read-only status box and a single close button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LtfsMgmtLib.Requester {
  /// <summary>
  /// Completion dialog: the icon and message of a CCompletionFormState, its status in a
  /// multi-line read-only box, and one closing button with the state's caption.
  /// </summary>
  public class CCompletionForm1 : Form {
    public CCompletionForm1( CCompletionFormState roFormState ) {
      PictureBox roPictureBox = new PictureBox();
      roPictureBox.SetBounds(12, 12, 32, 32);
      roPictureBox.Image = roFormState.Bitmap1;
      Label roMessageLabel = new Label();
      roMessageLabel.SetBounds(56, 12, 356, 40);
      roMessageLabel.Text = roFormState.MessageField;
      TextBox roStatusTextBox = new TextBox();
      roStatusTextBox.Multiline = true;
      roStatusTextBox.ReadOnly = true;
      roStatusTextBox.ScrollBars = ScrollBars.Both;
      roStatusTextBox.SetBounds(12, 60, 400, 160);
      roStatusTextBox.Text = roFormState.StatusField;
      Button roCloseButton = new Button();
      roCloseButton.SetBounds(337, 228, 75, 23);
      roCloseButton.Text = roFormState.Button1;
      // Clicking the button sets DialogResult to OK, which ends ShowDialog and closes the form.
      roCloseButton.DialogResult = DialogResult.OK;

      this.Controls.AddRange(new Control[] { roPictureBox, roMessageLabel, roStatusTextBox, roCloseButton });
      this.ActiveControl = roCloseButton;
      // The same button is both the accept and the cancel button, so Enter and Esc each close the
      // dialog with OK.
      this.AcceptButton = roCloseButton;
      this.CancelButton = roCloseButton;
      this.Text = roFormState.FormTitle;
      // The client width leaves a 12-pixel right margin, because the status box ends at 12 + 400
      // and the button at 337 + 75, both at 412.
      this.ClientSize = new Size(424, 263);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.StartPosition = FormStartPosition.CenterScreen;
    }
  }
}
