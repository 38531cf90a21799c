namespace LtfsMgmtLib.Requester {
  using System;
  using System.Windows.Forms;

  partial class CMgmtRequestForm {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;


    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if(disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CMgmtRequestForm));
      this.m_roTimer = new System.Windows.Forms.Timer(this.components);
      this.SuspendLayout();
      // 
      // m_roTimer
      // 
      this.m_roTimer.Tick += new System.EventHandler(this.On_Timer_Tick);
      // 
      // CMgmtRequestForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(292, 273);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "CMgmtRequestForm";
      this.Text = "LtfsMgmtRequestForm";
      this.ResumeLayout(false);

    }

    #endregion

    private Timer m_roTimer;
  }
}
