namespace LtfsGuiFormat
{
	partial class CFormatForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CFormatForm));
            this.m_roWarnVolumeTextBox = new System.Windows.Forms.TextBox();
            this.m_roEjectCheckBox = new System.Windows.Forms.CheckBox();
            this.m_roFormatFormOptionsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.m_roPolicyTextBox = new System.Windows.Forms.TextBox();
            this.m_roWarnSerialLabel = new System.Windows.Forms.Label();
            this.m_roPolicyLabel = new System.Windows.Forms.Label();
            this.m_roOptionsButton = new System.Windows.Forms.Button();
            this.m_roOKButton = new System.Windows.Forms.Button();
            this.m_roCancelButton = new System.Windows.Forms.Button();
            this.m_roVolumeTextBox = new System.Windows.Forms.TextBox();
            this.m_roSerialTextBox = new System.Windows.Forms.TextBox();
            this.m_roLabel5 = new System.Windows.Forms.Label();
            this.m_roLabel4 = new System.Windows.Forms.Label();
            this.m_roLabel3 = new System.Windows.Forms.Label();
            this.m_roLabel2 = new System.Windows.Forms.Label();
            this.m_roLabel1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_roFormatFormOptionsBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // m_roWarnVolumeTextBox
            // 
            this.m_roWarnVolumeTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.m_roWarnVolumeTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_roWarnVolumeTextBox.ForeColor = System.Drawing.Color.Red;
            resources.ApplyResources(this.m_roWarnVolumeTextBox, "m_roWarnVolumeTextBox");
            this.m_roWarnVolumeTextBox.Name = "m_roWarnVolumeTextBox";
            this.m_roWarnVolumeTextBox.ReadOnly = true;
            this.m_roWarnVolumeTextBox.TabStop = false;
            // 
            // m_roEjectCheckBox
            // 
            resources.ApplyResources(this.m_roEjectCheckBox, "m_roEjectCheckBox");
            this.m_roEjectCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_roFormatFormOptionsBindingSource, "EjectAfterFormat", true));
            this.m_roEjectCheckBox.Name = "m_roEjectCheckBox";
            this.m_roEjectCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_roFormatFormOptionsBindingSource
            // 
            this.m_roFormatFormOptionsBindingSource.DataSource = typeof(LtfsMgmtLib.Requests.CFormatOptions);
            // 
            // m_roPolicyTextBox
            // 
            this.m_roPolicyTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_roPolicyTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_roFormatFormOptionsBindingSource, "Policy", true));
            resources.ApplyResources(this.m_roPolicyTextBox, "m_roPolicyTextBox");
            this.m_roPolicyTextBox.Name = "m_roPolicyTextBox";
            this.m_roPolicyTextBox.ReadOnly = true;
            this.m_roPolicyTextBox.TabStop = false;
            // 
            // m_roWarnSerialLabel
            // 
            resources.ApplyResources(this.m_roWarnSerialLabel, "m_roWarnSerialLabel");
            this.m_roWarnSerialLabel.ForeColor = System.Drawing.Color.Red;
            this.m_roWarnSerialLabel.Name = "m_roWarnSerialLabel";
            // 
            // m_roPolicyLabel
            // 
            resources.ApplyResources(this.m_roPolicyLabel, "m_roPolicyLabel");
            this.m_roPolicyLabel.Name = "m_roPolicyLabel";
            // 
            // m_roOptionsButton
            // 
            resources.ApplyResources(this.m_roOptionsButton, "m_roOptionsButton");
            this.m_roOptionsButton.Name = "m_roOptionsButton";
            this.m_roOptionsButton.UseVisualStyleBackColor = true;
            this.m_roOptionsButton.Click += new System.EventHandler(this.On_OptionsButton_Click);
            // 
            // m_roOKButton
            // 
            resources.ApplyResources(this.m_roOKButton, "m_roOKButton");
            this.m_roOKButton.Name = "m_roOKButton";
            this.m_roOKButton.UseVisualStyleBackColor = true;
            this.m_roOKButton.Click += new System.EventHandler(this.On_OKButton_Click);
            // 
            // m_roCancelButton
            // 
            resources.ApplyResources(this.m_roCancelButton, "m_roCancelButton");
            this.m_roCancelButton.Name = "m_roCancelButton";
            this.m_roCancelButton.UseVisualStyleBackColor = true;
            this.m_roCancelButton.Click += new System.EventHandler(this.On_CancelButton_Click);
            // 
            // m_roVolumeTextBox
            // 
            this.m_roVolumeTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_roFormatFormOptionsBindingSource, "TapeVolumeName", true));
            resources.ApplyResources(this.m_roVolumeTextBox, "m_roVolumeTextBox");
            this.m_roVolumeTextBox.Name = "m_roVolumeTextBox";
            this.m_roVolumeTextBox.TextChanged += new System.EventHandler(this.On_VolumeTextBox_TextChanged);
            // 
            // m_roSerialTextBox
            // 
            this.m_roSerialTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_roFormatFormOptionsBindingSource, "TapeSerialNumber", true));
            resources.ApplyResources(this.m_roSerialTextBox, "m_roSerialTextBox");
            this.m_roSerialTextBox.Name = "m_roSerialTextBox";
            this.m_roSerialTextBox.TextChanged += new System.EventHandler(this.On_SerialTextBox_TextChanged);
            // 
            // m_roLabel5
            // 
            resources.ApplyResources(this.m_roLabel5, "m_roLabel5");
            this.m_roLabel5.Name = "m_roLabel5";
            // 
            // m_roLabel4
            // 
            resources.ApplyResources(this.m_roLabel4, "m_roLabel4");
            this.m_roLabel4.Name = "m_roLabel4";
            // 
            // m_roLabel3
            // 
            resources.ApplyResources(this.m_roLabel3, "m_roLabel3");
            this.m_roLabel3.Name = "m_roLabel3";
            // 
            // m_roLabel2
            // 
            resources.ApplyResources(this.m_roLabel2, "m_roLabel2");
            this.m_roLabel2.Name = "m_roLabel2";
            // 
            // m_roLabel1
            // 
            resources.ApplyResources(this.m_roLabel1, "m_roLabel1");
            this.m_roLabel1.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.m_roLabel1.Name = "m_roLabel1";
            // 
            // CFormatForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.m_roWarnVolumeTextBox);
            this.Controls.Add(this.m_roEjectCheckBox);
            this.Controls.Add(this.m_roPolicyTextBox);
            this.Controls.Add(this.m_roWarnSerialLabel);
            this.Controls.Add(this.m_roPolicyLabel);
            this.Controls.Add(this.m_roOptionsButton);
            this.Controls.Add(this.m_roOKButton);
            this.Controls.Add(this.m_roCancelButton);
            this.Controls.Add(this.m_roVolumeTextBox);
            this.Controls.Add(this.m_roSerialTextBox);
            this.Controls.Add(this.m_roLabel5);
            this.Controls.Add(this.m_roLabel4);
            this.Controls.Add(this.m_roLabel3);
            this.Controls.Add(this.m_roLabel2);
            this.Controls.Add(this.m_roLabel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "CFormatForm";
            this.Load += new System.EventHandler(this.On_FormatForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.m_roFormatFormOptionsBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.TextBox m_roWarnVolumeTextBox;
		private System.Windows.Forms.CheckBox m_roEjectCheckBox;
		private System.Windows.Forms.TextBox m_roPolicyTextBox;
		private System.Windows.Forms.Label m_roWarnSerialLabel;
		private System.Windows.Forms.Label m_roPolicyLabel;
		private System.Windows.Forms.Button m_roOptionsButton;
		private System.Windows.Forms.Button m_roOKButton;
		private System.Windows.Forms.Button m_roCancelButton;
		private System.Windows.Forms.TextBox m_roVolumeTextBox;
		private System.Windows.Forms.BindingSource m_roFormatFormOptionsBindingSource;
		private System.Windows.Forms.TextBox m_roSerialTextBox;
		private System.Windows.Forms.Label m_roLabel5;
		private System.Windows.Forms.Label m_roLabel4;
		private System.Windows.Forms.Label m_roLabel3;
		private System.Windows.Forms.Label m_roLabel2;
		private System.Windows.Forms.Label m_roLabel1;
	}
}
