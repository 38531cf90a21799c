/*
 * Holds the title, message, status, button text and icon for a completion form, and fills in
 * defaults for the button and icon. Each time the icon is set, including from the constructor, it
 * is also drawn into a new 32 by 32 bitmap, so Bitmap1 follows Icon1.
 */
using System;

using System.Drawing;
using LtfsMgmtRes.Properties;

namespace LtfsMgmtLib.Requester
{
	public class CCompletionFormState
	{
		public CCompletionFormState(
				string strFormTitle = "",
				string strMessageField = "",
				Icon roIcon1 = null,
				string strStatusField = "",
				string strButton1=""
			)
		{
			FormTitle = strFormTitle;
			MessageField = strMessageField;
			StatusField = strStatusField;
			// Empty button text falls back to the resource text for the close button.
			Button1 = (0 < strButton1.Length) ? strButton1 : StringResources.formComplete_CloseButton_Text;
			// With no icon given, the system Information icon is used, so Bitmap1 is drawn even
			// then.
			Icon1 = Object.ReferenceEquals(roIcon1, null) ? SystemIcons.Information : roIcon1;
		}

		public string FormTitle { get; set; }
		public string Button1 { get; set; }
		public string StatusField { get; set; }
		public string MessageField { get; set; }

		private Icon m_roIcon1;
		private Bitmap m_roBitmap1;
		public Bitmap Bitmap1 { get { return m_roBitmap1; } }
		public Icon Icon1
		{
			get
			{
				return m_roIcon1;
			}
			set
			{
				m_roIcon1 = value;
				m_roBitmap1 = new Bitmap(32, 32);
				Graphics graph = Graphics.FromImage(m_roBitmap1);
				graph.DrawIcon(m_roIcon1, 0, 0);
				graph.Dispose();
			}
		}
	}
}
