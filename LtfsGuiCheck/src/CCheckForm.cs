/*
 * Runs a consistency check on the drive named by a drive letter and shows the outcome. On load it
 * posts a device-info request and waits in a modal wait form until
 * On_GetDeviceInfoRequest_Progress stores the info. It then asks for confirmation with a message
 * chosen from that info. Next it posts a check request whose callback updates the wait form's
 * status for each stage and, when done, stores the status, timestamp and result lines. The load
 * handler reads those private fields only after the matching wait form returns true, and writes
 * them into the labels and text boxes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using LtfsMgmtLib.Base;
using LtfsMgmtLib.Requester;
using LtfsMgmtLib.Requests;

namespace LtfsGuiCheck
{
	/// <summary>
	/// 整合性check form
	/// </summary>
	public class CCheckForm : CMgmtRequestForm
	{
		#region メンバ

		/// <summary>
		/// Designer container; Dispose checks it for null before disposing it.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button m_roCloseButton;
		private System.Windows.Forms.TextBox m_roTextBox2;
		private System.Windows.Forms.Label m_roLabel3;
		private System.Windows.Forms.TextBox m_roTextBox1;
		private System.Windows.Forms.Label m_roLabel1;
		private System.Windows.Forms.Label m_roLabel2;
		private System.Windows.Forms.Panel panel1;

		#endregion

		#region メソッド

		/// <summary>
		/// 利用しているリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region コンポーネント デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CCheckForm));
			this.m_roCloseButton = new System.Windows.Forms.Button();
			this.m_roTextBox2 = new System.Windows.Forms.TextBox();
			this.m_roLabel3 = new System.Windows.Forms.Label();
			this.m_roTextBox1 = new System.Windows.Forms.TextBox();
			this.m_roLabel1 = new System.Windows.Forms.Label();
			this.m_roLabel2 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_roCloseButton
			// 
			resources.ApplyResources(this.m_roCloseButton, "m_roCloseButton");
			this.m_roCloseButton.BackColor = System.Drawing.SystemColors.Control;
			this.m_roCloseButton.Name = "m_roCloseButton";
			this.m_roCloseButton.UseVisualStyleBackColor = false;
			this.m_roCloseButton.Click += new System.EventHandler(this.On_CloseButton_Click);
			// 
			// m_roTextBox2
			// 
			resources.ApplyResources(this.m_roTextBox2, "m_roTextBox2");
			this.m_roTextBox2.BackColor = System.Drawing.SystemColors.Control;
			this.m_roTextBox2.Name = "m_roTextBox2";
			this.m_roTextBox2.ReadOnly = true;
			this.m_roTextBox2.TabStop = false;
			// 
			// m_roLabel3
			// 
			resources.ApplyResources(this.m_roLabel3, "m_roLabel3");
			this.m_roLabel3.BackColor = System.Drawing.SystemColors.Control;
			this.m_roLabel3.Name = "m_roLabel3";
			// 
			// m_roTextBox1
			// 
			this.m_roTextBox1.BackColor = System.Drawing.SystemColors.Control;
			this.m_roTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.m_roTextBox1, "m_roTextBox1");
			this.m_roTextBox1.Name = "m_roTextBox1";
			this.m_roTextBox1.ReadOnly = true;
			this.m_roTextBox1.TabStop = false;
			// 
			// m_roLabel1
			// 
			resources.ApplyResources(this.m_roLabel1, "m_roLabel1");
			this.m_roLabel1.BackColor = System.Drawing.SystemColors.Control;
			this.m_roLabel1.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.m_roLabel1.Name = "m_roLabel1";
			// 
			// m_roLabel2
			// 
			resources.ApplyResources(this.m_roLabel2, "m_roLabel2");
			this.m_roLabel2.BackColor = System.Drawing.SystemColors.Control;
			this.m_roLabel2.Name = "m_roLabel2";
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.Control;
			this.panel1.Controls.Add(this.m_roTextBox2);
			this.panel1.Controls.Add(this.m_roLabel1);
			this.panel1.Controls.Add(this.m_roTextBox1);
			this.panel1.Controls.Add(this.m_roLabel3);
			this.panel1.Controls.Add(this.m_roLabel2);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// CCheckForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ControlBox = false;
			this.Controls.Add(this.m_roCloseButton);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "CCheckForm";
			this.Load += new System.EventHandler(this.On_CheckForm_Load);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

        }

		#endregion

		/// <summary>
		/// デザイナでできない表示設定を行います。
		/// </summary>
		private void AdjustComponent()
		{
            // ラベルのフォント設定
			Font Title_GuiFont = new Font(SystemFonts.DialogFont.Name, 12, FontStyle.Bold);
			// Replaces the resource font of the title label with the dialog font's family at 12
			// points, bold.
			m_roLabel1.Font = Title_GuiFont;
		}

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="strDriveLetter">ドライブレター</param>
		public CCheckForm(string strDriveLetter)
		{
			// InitializeComponent must run first, because AdjustComponent sets a font on
			// m_roLabel1, which exists only after it.
			InitializeComponent();
			AdjustComponent();

			// Kept for both requests posted in the Load handler; the constructor itself posts
			// nothing.
			m_strDriveLetter = strDriveLetter;
		}

		/// <summary>
		/// Checkのコールバック関数
		/// </summary>
		/// <param name="roRequestResult">リクエスト結果</param>
		protected void On_CheckRequest_Progress(CMgmtRequest roRequestResult)
		{
			try
			{
				// An error carried by the request surfaces as an exception here and goes to the
				// catch.
				roRequestResult.ThrowIfError();

                // The cast holds because the Load handler registers this callback only for a
                // CCheckRequest.
                CCheckRequest roLtfsCheckRequest = (CCheckRequest)roRequestResult;

				CWaitFormState roWaitState = GetWaitFormState();

				switch (roRequestResult.Progress)
				{

                    case CMgmtRequest.EProgress.DONE:
						// Checkが完了
                        m_roCheckResultList = roLtfsCheckRequest.ResultList;
                        m_eCheckStatus = roLtfsCheckRequest.CheckStatus;
                        m_strCheckTimeStamp = roLtfsCheckRequest.CheckTimeStamp;
						// The results are stored before the wait form is closed with true, so the
						// Load handler finds them once its wait returns.
						CloseWaitForm(true);
						break;

                    // The intermediate stages only change the status text and leave the wait form
                    // open; progress values not listed are ignored.
                    case CMgmtRequest.EProgress.MEDIUM_UNMOUNTING:
						//Unmout中
						roWaitState.StatusField = LtfsMgmtRes.Properties.StringResources.formWait_Unmounting_Status;
						SetWaitFormState(roWaitState);
						break;

                    case CMgmtRequest.EProgress.CHECK_CHECKING:
                        // check中
                        roWaitState.StatusField = String.Format(LtfsMgmtRes.Properties.StringResources.formWait_Check_Checking_Status, roLtfsCheckRequest.CheckArg);
                        SetWaitFormState(roWaitState);
                        break;

                    case CMgmtRequest.EProgress.MEDIUM_MOUNTING:
						//mount中
						roWaitState.StatusField = LtfsMgmtRes.Properties.StringResources.formWait_Mounting_Status;
						SetWaitFormState(roWaitState);
						break;
				}
			}
			catch (Exception ex)
			{
				// Reports the error and ends the wait with false, unlike the true used on success.
				HandleException(ex);
				CloseWaitForm(false);
			}
		}

		/// <summary>
		/// デバイス情報取得のコールバック関数
		/// </summary>
		/// <param name="roRequestResult">リクエスト結果</param>
        protected void On_GetDeviceInfoRequest_Progress(CMgmtRequest roRequestResult)
		{
			try
			{
				roRequestResult.ThrowIfError();

				CWaitFormState roWaitState = GetWaitFormState();

				switch (roRequestResult.Progress)
				{
                    // Only DONE is handled; any other progress leaves the wait form open.
                    case CMgmtRequest.EProgress.DONE:
						// 完了
						CloseWaitForm(true);
                        CGetDeviceInfoRequest roDeviceInfoRequest = (CGetDeviceInfoRequest)roRequestResult;
                        m_roLtfsDeviceInfo = roDeviceInfoRequest.DeviceInfo;
                        break;
				}
			}
			catch (Exception ex)
			{
				HandleException(ex);
				CloseWaitForm(false);
			}
		}

        //////////////////////////
        /// getメソッド
        //////////////////////////

        /// <summary>
        /// 確認メッセージを取得
        /// </summary>
        /// <returns>確認メッセージ</returns>
        private string GetConfirmationText()
        {
            string strConfirmationText;

            // A version warning applies only to a drive that is not a 3592 whose firmware string
            // sorts before the base level under CompareTo, a text comparison rather than a numeric
            // one. Otherwise the inconsistency reason is checked.
            if (!m_roLtfsDeviceInfo.Is3592Drive && m_roLtfsDeviceInfo.DriveFirmware.CompareTo(LtfsMgmtRes.Properties.StringResources.formCheck_BaseFirmwareLevel) < 0)
            {
                strConfirmationText = String.Format(LtfsMgmtRes.Properties.StringResources.formConfirm_CheckVersion_Text, m_roLtfsDeviceInfo.DriveFirmware, LtfsMgmtRes.Properties.StringResources.formCheck_BaseFirmwareLevel);
            }
            else if (m_roLtfsDeviceInfo.InconsistencyReason == 1)
            {
                // 不整合メッセージが取得できていた場合、特別なメッセージを表示する
                strConfirmationText = LtfsMgmtRes.Properties.StringResources.formConfirm_CheckEODMissing_Text;
            }
            else
            {
                // The plain confirmation text is used when neither the firmware warning nor an
                // inconsistency reason of exactly 1 applies.
                strConfirmationText = LtfsMgmtRes.Properties.StringResources.formConfirm_Check_Text;
            }
            return strConfirmationText;
        }

        //////////////////
        /// コールバックメソッド
        //////////////////

        void On_CheckForm_Load(object sender, EventArgs e)
		{
			// Starts false so that the finally block closes the form on any early return or on an
			// exception raised before the last wait succeeds.
			bool bRet = false;

			// ここで開始処理を起動する
			try
			{
				// デバイス情報を最新の状態にする
				CMgmtRequest roDeviceInfoRequest = new LtfsMgmtLib.Requests.CGetDeviceInfoRequest();
				roDeviceInfoRequest.DriveLetter = m_strDriveLetter;
				PostRequest(roDeviceInfoRequest, On_GetDeviceInfoRequest_Progress);

				bRet = ShowModalWaitForm(new CWaitFormState(LtfsMgmtRes.Properties.StringResources.formWait_Configure_Retrieving_Title, LtfsMgmtRes.Properties.StringResources.formWait_Configure_Retrieving_Text));
				// A false result from any of the three modal steps returns here, and the finally
				// block then closes the form.
				if (!bRet)
					return;

				// 確認ダイアログを表示する
                bRet = ShowModalConfirmationForm(new CConfirmationFormState(LtfsMgmtRes.Properties.StringResources.formConfirm_Check_Title, GetConfirmationText()));
				if (!bRet)
					return;

				// Checkを実行する
                CMgmtRequest roCheckRequest = new LtfsMgmtLib.Requests.CCheckRequest();
				roCheckRequest.DriveLetter = m_strDriveLetter;
				// The request is posted before the wait form is shown, so its progress callbacks
				// can update that form.
				PostRequest(roCheckRequest, On_CheckRequest_Progress);

				// This form is hidden while the check runs, leaving only the wait form on screen.
				Visible = false;

				bRet = ShowModalWaitForm(new CWaitFormState(LtfsMgmtRes.Properties.StringResources.formWait_Check_Checking_Title, LtfsMgmtRes.Properties.StringResources.formWait_Check_Checking_Text));
				if (!bRet)
					return;

                // checkの実行結果を表示する
                m_roLabel2.Text = LtfsMgmtRes.Properties.StringResources.formCheck_Date_Label;
                m_roLabel3.Text = m_strCheckTimeStamp;

                // Consistent and Repaired each have their own text; any other status shows the
                // failure text.
                switch (m_eCheckStatus)
                { 
                    case ECheckStatus.Consistent:
                        m_roTextBox1.Text = LtfsMgmtRes.Properties.StringResources.formCheck_Status_Consistent;
                        break;
                    case ECheckStatus.Repaired:
                        m_roTextBox1.Text = LtfsMgmtRes.Properties.StringResources.formCheck_Status_Repaired;
                        break;
                    default:
                        m_roTextBox1.Text = LtfsMgmtRes.Properties.StringResources.formCheck_Status_Fail;
                        break;
                }
   
                // Each result string becomes one line of the read-only text box.
                m_roTextBox2.Lines = m_roCheckResultList.ToArray();
			}
			catch (Exception ex)
			{
				// The exception is reported without being rethrown. If it occurs after the last
				// wait returned true, bRet stays true and the form remains open.
				HandleException(ex);
			}
			finally
			{
				// フォームを消す必要がある場合には消す
				if (!bRet)
					Close();
			}
		}

		/// <summary>
		/// ControlBox is false, so this button is the form's own way to close.
		/// </summary>
		void On_CloseButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		#endregion

		#region プロパティ

		/// <summary>ドライブレター</summary>
		private string m_strDriveLetter;

        /// <summary>デバイス情報</summary>
        private CLtfsDeviceInfo m_roLtfsDeviceInfo;

        /// <summary>チェック結果リスト</summary>
        private List<string> m_roCheckResultList;

        /// <summary>
        /// Set by the check callback on DONE and read by the Load handler to choose the status text
        /// and the date label.
        /// </summary>
        private ECheckStatus m_eCheckStatus;
        private string m_strCheckTimeStamp;

		#endregion
	}
}
