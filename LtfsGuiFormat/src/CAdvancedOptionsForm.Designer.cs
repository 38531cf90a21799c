namespace LtfsGuiFormat
{
	partial class CAdvancedOptionsForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CAdvancedOptionsForm));
            this.m_roNameTextBox = new System.Windows.Forms.TextBox();
            this.m_roFormatFormOptionsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.m_roNameWarnLabel = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.m_roPreventCheckBox = new System.Windows.Forms.CheckBox();
            this.m_roLabel2 = new System.Windows.Forms.Label();
            this.m_roLabel3 = new System.Windows.Forms.Label();
            this.m_roBlockLabel = new System.Windows.Forms.Label();
            this.m_roSizeWarnTextBox = new System.Windows.Forms.TextBox();
            this.m_roSizeTextBox = new System.Windows.Forms.TextBox();
            this.m_roUnitComboBox = new System.Windows.Forms.ComboBox();
            this.m_roBlockSizeComboBox = new System.Windows.Forms.ComboBox();
            this.m_roOKButton = new System.Windows.Forms.Button();
            this.m_roCancelButton = new System.Windows.Forms.Button();
            this.m_roLabel1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_roFormatFormOptionsBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // m_roNameTextBox
            // 
            this.m_roNameTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_roFormatFormOptionsBindingSource, "NameFilter", true));
            resources.ApplyResources(this.m_roNameTextBox, "m_roNameTextBox");
            this.m_roNameTextBox.Name = "m_roNameTextBox";
            this.m_roNameTextBox.TextChanged += new System.EventHandler(this.On_NameTextBox_TextChanged);
            // 
            // m_roFormatFormOptionsBindingSource
            // 
            this.m_roFormatFormOptionsBindingSource.DataSource = typeof(LtfsMgmtLib.Requests.CFormatOptions);
            // 
            // m_roNameWarnLabel
            // 
            resources.ApplyResources(this.m_roNameWarnLabel, "m_roNameWarnLabel");
            this.m_roNameWarnLabel.ForeColor = System.Drawing.Color.Red;
            this.m_roNameWarnLabel.Name = "m_roNameWarnLabel";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.ForeColor = System.Drawing.Color.Red;
            this.label6.Name = "label6";
            // 
            // m_roPreventCheckBox
            // 
            resources.ApplyResources(this.m_roPreventCheckBox, "m_roPreventCheckBox");
            this.m_roPreventCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_roFormatFormOptionsBindingSource, "PreventPolicyUpdate", true));
            this.m_roPreventCheckBox.Name = "m_roPreventCheckBox";
            this.m_roPreventCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_roLabel2
            // 
            resources.ApplyResources(this.m_roLabel2, "m_roLabel2");
            this.m_roLabel2.Name = "m_roLabel2";
            // 
            // m_roLabel3
            // 
            resources.ApplyResources(this.m_roLabel3, "m_roLabel3");
            this.m_roLabel3.Name = "m_roLabel3";
            // 
            // m_roBlockLabel
            // 
            resources.ApplyResources(this.m_roBlockLabel, "m_roBlockLabel");
            this.m_roBlockLabel.Name = "m_roBlockLabel";
            // 
            // m_roSizeWarnTextBox
            // 
            this.m_roSizeWarnTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.m_roSizeWarnTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_roSizeWarnTextBox.ForeColor = System.Drawing.Color.Red;
            resources.ApplyResources(this.m_roSizeWarnTextBox, "m_roSizeWarnTextBox");
            this.m_roSizeWarnTextBox.Name = "m_roSizeWarnTextBox";
            this.m_roSizeWarnTextBox.ReadOnly = true;
            this.m_roSizeWarnTextBox.TabStop = false;
            // 
            // m_roSizeTextBox
            // 
            this.m_roSizeTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_roFormatFormOptionsBindingSource, "SizeFilter", true));
            resources.ApplyResources(this.m_roSizeTextBox, "m_roSizeTextBox");
            this.m_roSizeTextBox.Name = "m_roSizeTextBox";
            this.m_roSizeTextBox.TextChanged += new System.EventHandler(this.On_SizeTextBox_TextChanged);
            // 
            // m_roUnitComboBox
            // 
            this.m_roUnitComboBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_roFormatFormOptionsBindingSource, "SizeFilterUnit", true));
            this.m_roUnitComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_roUnitComboBox.FormattingEnabled = true;
            this.m_roUnitComboBox.Items.AddRange(new object[] {
            resources.GetString("m_roUnitComboBox.Items"),
            resources.GetString("m_roUnitComboBox.Items1"),
            resources.GetString("m_roUnitComboBox.Items2"),
            resources.GetString("m_roUnitComboBox.Items3")});
            resources.ApplyResources(this.m_roUnitComboBox, "m_roUnitComboBox");
            this.m_roUnitComboBox.Name = "m_roUnitComboBox";
            // 
            // m_roBlockSizeComboBox
            // 
            this.m_roBlockSizeComboBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_roFormatFormOptionsBindingSource, "BlockSize", true));
            this.m_roBlockSizeComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.m_roBlockSizeComboBox, "m_roBlockSizeComboBox");
            this.m_roBlockSizeComboBox.Name = "m_roBlockSizeComboBox";
            // 
            // m_roOKButton
            // 
            resources.ApplyResources(this.m_roOKButton, "m_roOKButton");
            this.m_roOKButton.BackColor = System.Drawing.SystemColors.Control;
            this.m_roOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_roOKButton.Name = "m_roOKButton";
            this.m_roOKButton.UseVisualStyleBackColor = false;
            this.m_roOKButton.Click += new System.EventHandler(this.On_OKButton_Click);
            // 
            // m_roCancelButton
            // 
            resources.ApplyResources(this.m_roCancelButton, "m_roCancelButton");
            this.m_roCancelButton.BackColor = System.Drawing.SystemColors.Control;
            this.m_roCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_roCancelButton.Name = "m_roCancelButton";
            this.m_roCancelButton.UseVisualStyleBackColor = false;
            this.m_roCancelButton.Click += new System.EventHandler(this.On_CancelButton_Click);
            // 
            // m_roLabel1
            // 
            resources.ApplyResources(this.m_roLabel1, "m_roLabel1");
            this.m_roLabel1.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.m_roLabel1.Name = "m_roLabel1";
            // 
            // CAdvancedOptionsForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ControlBox = false;
            this.Controls.Add(this.m_roNameTextBox);
            this.Controls.Add(this.m_roNameWarnLabel);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.m_roPreventCheckBox);
            this.Controls.Add(this.m_roLabel2);
            this.Controls.Add(this.m_roLabel3);
            this.Controls.Add(this.m_roBlockLabel);
            this.Controls.Add(this.m_roSizeWarnTextBox);
            this.Controls.Add(this.m_roSizeTextBox);
            this.Controls.Add(this.m_roUnitComboBox);
            this.Controls.Add(this.m_roBlockSizeComboBox);
            this.Controls.Add(this.m_roOKButton);
            this.Controls.Add(this.m_roCancelButton);
            this.Controls.Add(this.m_roLabel1);
            this.Name = "CAdvancedOptionsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.m_roFormatFormOptionsBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.TextBox m_roNameTextBox;
		private System.Windows.Forms.Label m_roNameWarnLabel;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.CheckBox m_roPreventCheckBox;
		private System.Windows.Forms.Label m_roLabel2;
		private System.Windows.Forms.Label m_roLabel3;
		private System.Windows.Forms.Label m_roBlockLabel;
		private System.Windows.Forms.TextBox m_roSizeWarnTextBox;
		private System.Windows.Forms.TextBox m_roSizeTextBox;
		private System.Windows.Forms.ComboBox m_roUnitComboBox;
		private System.Windows.Forms.ComboBox m_roBlockSizeComboBox;
		private System.Windows.Forms.Button m_roOKButton;
		private System.Windows.Forms.Button m_roCancelButton;
		private System.Windows.Forms.Label m_roLabel1;
		private System.Windows.Forms.BindingSource m_roFormatFormOptionsBindingSource;
	}
}
