/*
 * Builds a fixed-size confirmation dialog in code from a CConfirmationFormState, with an icon,
 * message and status labels, and OK and Cancel buttons whose result the caller reads from
 * ShowDialog.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LtfsMgmtLib.Requester {
  /// <summary>
  /// Confirmation dialog: the icon, message and status of a CConfirmationFormState, with OK
  /// (go on) and Cancel.
  /// </summary>
  public class CConfirmationForm1 : Form {
    public CConfirmationForm1( CConfirmationFormState roFormState ) {
      PictureBox roPictureBox = new PictureBox();
      roPictureBox.SetBounds(12, 12, 32, 32);
      roPictureBox.Image = roFormState.Bitmap1;
      Label roMessageLabel = new Label();
      roMessageLabel.SetBounds(56, 12, 356, 60);
      roMessageLabel.Text = roFormState.MessageField;
      Label roStatusLabel = new Label();
      roStatusLabel.SetBounds(56, 80, 356, 32);
      roStatusLabel.Text = roFormState.StatusField;
      Button roOKButton = new Button();
      roOKButton.SetBounds(256, 120, 75, 23);
      roOKButton.Text = "OK";
      // These DialogResult values end ShowDialog with OK or Cancel when the matching button is
      // clicked.
      roOKButton.DialogResult = DialogResult.OK;
      Button roCancelButton = new Button();
      roCancelButton.SetBounds(337, 120, 75, 23);
      roCancelButton.Text = "Cancel";
      roCancelButton.DialogResult = DialogResult.Cancel;

      this.Controls.AddRange(new Control[] { roPictureBox, roMessageLabel, roStatusLabel, roOKButton, roCancelButton });
      // Enter presses OK and Esc presses Cancel. With MaximizeBox and MinimizeBox off, only the
      // close box remains, and closing through it also returns Cancel.
      this.AcceptButton = roOKButton;
      this.CancelButton = roCancelButton;
      this.Text = roFormState.FormTitle;
      this.ClientSize = new Size(424, 155);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.StartPosition = FormStartPosition.CenterScreen;
    }
  }
}
