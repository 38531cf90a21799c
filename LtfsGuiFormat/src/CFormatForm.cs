/*
 * Runs one tape format for the drive letter it was built with. On load it asks for confirmation
 * and closes if the user declines. While the form is open, the serial and volume boxes and the
 * advanced options dialog all edit one shared CFormatOptions object, and the OK button is enabled
 * only while that object reports itself valid. OK posts a CFormatRequest carrying those options
 * and blocks on a wait dialog, which On_FormatRequest_Progress updates and finally closes. It then
 * shows the stored result lines and closes this form.
 */
using LtfsMgmtLib.Requester;
using LtfsMgmtLib.Requests;
using LtfsMgmtRes.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace LtfsGuiFormat
{
	#region CFormatForm
	/*++
	=== Class Summary ===

	This module defines 'format' GUI.

	[Classes]

	CFormatForm: The 'format' GUI class.

	--*/
	#endregion

	#region CFormatForm

	/// <summary>
	/// 'Format' GUI class.
	/// </summary>
	public partial class CFormatForm : CMgmtRequestForm
	{
		#region Member Variables

		/// <summary>
		/// Drive letter.
		/// </summary>

		private string  m_strDriveLetter;

		/// <summary>
		/// Result of 'format' request.
		/// </summary>

		private List<string>  m_roResultList;

		/// <summary>
		/// Format option.
		/// </summary>

		private  CFormatOptions  m_roOptions = new CFormatOptions();

		#endregion

		#region CFormatForm
		/*++
		[Summary]

		Performs operations to initialize this class.

		[Arguments]

		strDriveLetter: Drive letter.

		[Return Value]

		none

		--*/
		#endregion

		public CFormatForm( string strDriveLetter )
		{
			// Load all controls

			InitializeComponent();

			// Adjust appearance

			AdjustComponent();

			// Set drive letter

			m_strDriveLetter = strDriveLetter;

			// Adjust warnings

			m_roWarnSerialLabel.Text = StringResources.formFormat_WarnInvalidSerial_Text;
			// Both warnings get their text here, but only the TextChanged handlers show or hide
			// them, by testing the current value against the options' validity checks.
			m_roWarnVolumeTextBox.Text = StringResources.formFormat_WarnInvalidVolume_Text;

			// Set options

			m_roFormatFormOptionsBindingSource.DataSource = m_roOptions;

			return;
		}

		#region AdjustComponent
		/*++
		[Summary]

		Adjusts appearance of controls.

		[Arguments]

		none

		[Return Value]

		none

		--*/
		#endregion

		private void AdjustComponent ()
		{
			// Only the name of the system dialog font is taken. Size and style are replaced with
			// 12-point bold, which makes the first label read as the heading.
			Font roFont = new Font( SystemFonts.DialogFont.Name, 12f, FontStyle.Bold );
			m_roLabel1.Font = roFont;

			return;
		}

		#region On_FormatRequest_Progress
		/*++
		[Summary]

		'Format' asynchronous call back function.

		[Arguments]

		roRequestResult: Reference to the object on which this call back function is called.

		[Return Value]

		none

		--*/
		#endregion

		protected void On_FormatRequest_Progress( CMgmtRequest roRequestResult )
		{
			// Called for each progress step of the request posted in On_OKButton_Click.
			// ThrowIfError rethrows any error the request reports, so it reaches the catch, which
			// closes the wait dialog with false before handling the exception.
			try
			{
				///////////////////
				// Check for error
				///////////////////

				roRequestResult.ThrowIfError();

				/////////////////
				// Give progress
				/////////////////

				CFormatRequest  roRequest = (CFormatRequest)roRequestResult;
				// The current wait state is fetched, only its status field is changed, and it is
				// written back, so the title and text given when the wait dialog opened are kept.
				CWaitFormState  roState = GetWaitFormState();

				switch( roRequestResult.Progress )
				{
				// The result lines are copied before the wait dialog is closed with true, because
				// the completion message built after the wait returns reads m_roResultList.
				case CMgmtRequest.EProgress.DONE:
					m_roResultList = roRequest.ResultList;
					CloseWaitForm( true );
					break;

				case CMgmtRequest.EProgress.MEDIUM_UNMOUNTING:
					roState.StatusField = StringResources.formWait_Unmounting_Status;
					SetWaitFormState( roState );
					break;

				case CMgmtRequest.EProgress.FORMAT_FORMATTING:
					// The formatting status inserts the request's FormatArg into the resource text
					// through string.Format. Progress values not listed in this switch change
					// nothing.
					roState.StatusField = string.Format( StringResources.formWait_Format_Formatting_Status, roRequest.FormatArg );
					SetWaitFormState( roState );
					break;

				case CMgmtRequest.EProgress.MEDIUM_MOUNTING:
					roState.StatusField = StringResources.formWait_Mounting_Status;
					SetWaitFormState( roState );
					break;

				case CMgmtRequest.EProgress.MEDIUM_EJECTING:
					roState.StatusField = StringResources.formWait_Ejecting_Status;
					SetWaitFormState( roState );
					break;
				}
			}
			catch ( Exception e )
			{
				CloseWaitForm( false );
				HandleException( e );
			}

			return;
		}

		#region On_FormatForm_Load
		/*++
		[Summary]

		'Format' dialog load event handler.

		[Arguments]

		sender: Reference to the object that sends this event.
		e: Argument object.

		[Return Value]

		none

		--*/
		#endregion

		private void On_FormatForm_Load (object sender, EventArgs e)
		{
			// Show confirmation form

			bool bExecuteFormat = ShowModalConfirmationForm
			(
				new CConfirmationFormState
						(
							StringResources.formConfirm_Format_Title,
							StringResources.formConfirm_Format_Text,
							null,
							null
						)
			);

			// Declining closes the form during Load, before any request is built, so nothing is
			// sent to the drive.
			if ( bExecuteFormat == false )
			{
				Close();
			}

			return;
		}

		#region On_OKButton_Click
		/*++
		[Summary]

		'OK' button click event handler.

		[Arguments]

		sender: Reference to the object that sends this event.
		e: Argument object.

		[Return Value]

		none

		--*/
		#endregion

		private void On_OKButton_Click (object sender, EventArgs e)
		{
			// Stays false when the wait ends without success or when an exception is thrown, and
			// then the completion form is skipped.
			bool  bCompleted = false;

			try
			{
				CFormatRequest roRequest  = new CFormatRequest();
				roRequest.DriveLetter = m_strDriveLetter;
				// The request gets the same options object that the text boxes and the advanced
				// dialog edit, not a copy.
				roRequest.FormatOptions = m_roOptions;

				// Request to start 'Format Request'

				PostRequest( roRequest, On_FormatRequest_Progress );

				// Show 'Wait format' dialog

				bCompleted = ShowModalWaitForm
				(
					new CWaitFormState
							(
								StringResources.formWait_Format_Formatting_Title,
								StringResources.formWait_Format_Formatting_Text,
								""
							)
				);

				// Show completion form

				if ( bCompleted == true )
				{
					StringBuilder roMessage = new StringBuilder();
					roMessage.Append( StringResources.formComplete_Format_Label1 );
					roMessage.Append( Environment.NewLine );
					roMessage.Append( Environment.NewLine );
					// The message is the fixed label, a blank line, then one result per line. For
					// results A and B it reads: label, empty line, A, B.
					roMessage.Append( String.Join( Environment.NewLine, m_roResultList ) );

					ShowModalCompletionForm
					(
						new CCompletionFormState
						(
							StringResources.formComplete_Format_Title,
							StringResources.formComplete_Format_Text1,
							null,
							roMessage.ToString(),
							StringResources.formComplete_OKButton_Text
						)
					);
				}
			}
			catch ( Exception eException )
			{
				HandleException( eException );
			}

			// The form closes after every outcome (completed, failed or thrown), so each instance
			// performs at most one format.
			Close();

			return;
		}

		#region On_CancelButton_Click
		/*++
		[Summary]

		'Cancel' button click event handler.

		[Arguments]

		sender: Reference to the object that sends this event.
		e: Argument object.

		[Return Value]

		none

		--*/
		#endregion

		private void On_CancelButton_Click (object sender, EventArgs e)
		{
			Close();
			return;
		}
		#region On_OptionsButton_Click
		/*++
		[Summary]

		'Format option' button click event handler.

		[Arguments]

		sender: Reference to the object that sends this event.
		e: Argument object.

		[Return Value]

		none

		--*/
		#endregion

		private void On_OptionsButton_Click (object sender, EventArgs e)
		{
			// Run option form

			CFormatOptions        roOptions = new CFormatOptions( m_roOptions );
			// The advanced dialog edits a copy, so Cancel leaves m_roOptions unchanged. Only an OK
			// result copies the values back.
			CAdvancedOptionsForm  roForm = new CAdvancedOptionsForm( roOptions );
			DialogResult          eResult = roForm.ShowDialog();

			// A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
			// Only its result value is used after this point.
			roForm.Dispose();

			// Set option

			if ( eResult == DialogResult.OK )
			{
				m_roOptions.CopyValuesFrom( roOptions );
				// ResetBindings with false rereads every bound value, since only values changed
				// and not the set of properties. This makes the policy and eject controls show the
				// copied options.
				m_roFormatFormOptionsBindingSource.ResetBindings( false );
			}

			// Adjust appearance

			m_roPolicyLabel.Visible = ( 0 < m_roOptions.Policy.Length );

			return;
		}

		#region On_SerialTextBox_TextChanged
		/*++
		[Summary]

		'Serial number' text box text changed event handler.

		[Arguments]

		sender: Reference to the object that sends this event.
		e: Argument object.

		[Return Value]

		none

		--*/
		#endregion

		private void On_SerialTextBox_TextChanged (object sender, EventArgs e)
		{
			// By default a binding writes back only when the control is validated. The value is
			// therefore copied on every change, so the check below sees the text as typed.
			m_roOptions.TapeSerialNumber = m_roSerialTextBox.Text;

			// Adjust appearance

			bool bStatus = m_roOptions.IsTapeSerialNumberValid;
			m_roWarnSerialLabel.Visible = !bStatus;
			m_roSerialTextBox.ForeColor = bStatus ? Color.Black : Color.Red;

			// OK depends on the whole options object, so each field's handler recomputes it. For
			// example, a valid serial with an invalid volume name still leaves OK disabled.
			m_roOKButton.Enabled = m_roOptions.IsValid;

			return;
		}

		#region On_VolumeTextBox_TextChanged
		/*++
		[Summary]

		'Volume name' text box text changed event handler.

		[Arguments]

		sender: Reference to the object that sends this event.
		e: Argument object.

		[Return Value]

		none

		--*/
		#endregion

		private void On_VolumeTextBox_TextChanged (object sender, EventArgs e)
		{
			m_roOptions.TapeVolumeName = m_roVolumeTextBox.Text;

			// Adjust appearance

			bool bStatus = m_roOptions.IsTapeVolumeNameValid;	
			m_roWarnVolumeTextBox.Visible = !bStatus;
			m_roVolumeTextBox.ForeColor = bStatus ? Color.Black : Color.Red;

			// Recomputed here as well, so editing either field last leaves the button state
			// current.
			m_roOKButton.Enabled = m_roOptions.IsValid;

			return;
		}
	}
	#endregion
}
