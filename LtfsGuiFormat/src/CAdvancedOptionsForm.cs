/*
 * Lets the user edit the filter and block size fields of a CFormatOptions object passed in by the
 * caller, changing that object directly as the user types. Each filter text change stores the text
 * and reruns CheckFilterFields. That check shows or hides the warnings, recolours the boxes and
 * enables OK only while the filters are valid. The block size choice appears only when a registry
 * flag is non-zero, and the caller reads the chosen button from DialogResult.
 */
using LtfsMgmtLib.Requests;
using LtfsMgmtRes.Properties;
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LtfsGuiFormat
{
	#region CAdvancedOptionsForm
	/*++
	=== Class Summary ===

	This module defines 'advanced option' GUI.

	[Classes]

	CAdvancedOptionsForm: The 'advanced option' GUI class.

	--*/
	#endregion

	#region CAdvancedOptionsForm

	/// <summary>
	/// 'Advanced option' GUI class.
	/// </summary>
	public partial class CAdvancedOptionsForm : Form
	{
		#region Member Variables

		/// <summary>
		/// Format option.
		/// </summary>

		private CFormatOptions  m_roOptions;

		#endregion

		#region CAdvancedOptionsForm
		/*++
		[Summary]

		Performs operations to initialize this class.

		[Arguments]

		roOpts: 'Format' option object which contains 'advanced option'.

		[Return Value]

		none

		--*/
		#endregion

		public CAdvancedOptionsForm( CFormatOptions roOpts )
		{
			m_roOptions = roOpts;

			// Load all controls

			InitializeComponent();

			// Adjust appearance

			AdjustComponent();

			// Adjust warnings

			m_roSizeWarnTextBox.Text = StringResources.formFormat_WarnInvalidSizeFilter_Text;
			// The name warning starts with the no-size text. CheckFilterFields swaps in the
			// too-long text when both filters are present.
			m_roNameWarnLabel.Text = StringResources.formFormat_WarnNameFilterNoSize_Text;

			// Enable OK button

			m_roOKButton.Enabled = true;

			bool bVisible = false;

			try
			{
				// Read the value of registry which sets whether display "Block Size" or not
				int iPanelsFlag = (int)Registry.GetValue( @"HKEY_LOCAL_MACHINE\SOFTWARE\IBM\LTFS\Panels", "EnableBlockSizeSelection", 0 );
				// Any non-zero value shows the block size controls. A missing key makes GetValue
				// return null and the int cast throw, and a value that is not a 32-bit number
				// fails the cast. Both cases land in the catch and keep the controls hidden.
				bVisible = ( iPanelsFlag != 0 ) ? true : false;
			}
			catch ( Exception )
			{
				// Nothing to do
				bVisible = false;
			}

			// Change visibility of "Block Size" controls
			m_roBlockLabel.Visible = bVisible;
			m_roBlockSizeComboBox.Visible = bVisible;

			// Add available block size to "Block Size" comboxbox 
			m_roBlockSizeComboBox.Items.AddRange( m_roOptions.AvailableBlockSizes );

			// Set option to GUI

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
			Font roFont = new Font( SystemFonts.DialogFont.Name, 12f, FontStyle.Bold );
			m_roLabel1.Font = roFont;

			return;
		}

		#region Options
		/*++
		[Summary]

		Returns the values of option.

		[Arguments]

		none

		[Return Value]

		Format options

		--*/
		#endregion

		public CFormatOptions Options
		{
			get
			{
				// Returns the same object that was passed to the constructor, which this dialog
				// has edited in place.
				return m_roOptions;
			}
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
			// The designer sets this button's DialogResult to OK and the Cancel button's to
			// Cancel. That is the value ShowDialog returns to the caller.
			Close();
			return;
		}
		#region On_SizeTextBox_TextChanged
		/*++
		[Summary]

		'Size filter' text box text changed event handler.

		[Arguments]

		sender: Reference to the object that sends this event.
		e: Argument object.

		[Return Value]

		none

		--*/
		#endregion

		private void On_SizeTextBox_TextChanged (object sender, EventArgs e)
		{
			// As in the main form, the filter is stored on each change so the checks read the text
			// as typed rather than waiting for the binding.
			m_roOptions.SizeFilter = m_roSizeTextBox.Text;

			CheckFilterFields();
			return;
		}
		#region On_NameTextBox_TextChanged
		/*++
		[Summary]

		'Name filter' text box text changed event handler.

		[Arguments]

		sender: Reference to the object that sends this event.
		e: Argument object.

		[Return Value]

		none

		--*/
		#endregion

		private void On_NameTextBox_TextChanged (object sender, EventArgs e)
		{
			m_roOptions.NameFilter = m_roNameTextBox.Text;

			CheckFilterFields();
			return;
		}

		#region CheckFilterFields
		/*++
		[Summary]

		Checks filter fields and adjust GUI appearance.

		[Arguments]

		none

		[Return Value]

		none

		--*/
		#endregion

		private void CheckFilterFields ()
		{
			// Check size filter

			bool bStatus = m_roOptions.IsSizeFilterValid;

			// The size warning and the red text follow IsSizeFilterValid directly.
			m_roSizeWarnTextBox.Visible = !bStatus;
			m_roSizeTextBox.ForeColor = bStatus ? Color.Black : Color.Red;

			// Check name filter

			bool bNameWarn;
			if ( 0 < m_roOptions.NameFilter.Length )
			{
				// An empty name hides the warning. A name with an empty size always warns with the
				// no-size text. When both are present, the warning shows the too-long text only if
				// IsNameFilterValid is false. For name "a" and an empty size, the no-size warning
				// shows.
				if ( 0 < m_roOptions.SizeFilter.Length )
				{
					bool bNameFilterStatus = m_roOptions.IsNameFilterValid;
					m_roNameWarnLabel.Visible = bNameWarn = !bNameFilterStatus;
					m_roNameWarnLabel.Text = StringResources.formFormat_WarnTooLongNameFilter_Text;
				}
				else
				{
					m_roNameWarnLabel.Visible = bNameWarn = true;
					m_roNameWarnLabel.Text = StringResources.formFormat_WarnNameFilterNoSize_Text;	
				}
			}
			else
			{
				m_roNameWarnLabel.Visible = bNameWarn = false;
			}

			// The name box colour follows the warning, so it turns red in both warning cases;
			// the label's Visible reads false while the form is not shown yet.
			m_roNameTextBox.ForeColor = bNameWarn ? Color.Red : Color.Black;

			// OK follows IsFiltersValid alone, recomputed after every filter edit.
			m_roOKButton.Enabled = m_roOptions.IsFiltersValid;

			return;
		}
	}
	#endregion
}
