/*
 * Holds the caption, message, status text and icon that a confirmation form shows. The constructor
 * falls back to a default status string and the system exclamation icon when those arguments are
 * null. Setting Icon1 at any time also renders a new 32x32 bitmap, so Bitmap1 always reflects the
 * most recent icon.
 */
using System.Drawing;

using LtfsMgmtRes.Properties;

namespace LtfsMgmtLib.Requester
{
  public class CConfirmationFormState
  {
    #region  Member Variables

    private Icon m_roIcon1;
    private Bitmap m_roBitmap1;

    #endregion

    #region  Construction
    public CConfirmationFormState(string strFormTitle = "", string strMessageLabel = "",
        string strLabel1 = null, Icon roIcon1 = null)
    {
      FormTitle = strFormTitle;
      MessageField = strMessageLabel;
      // Only null selects the default status text; an empty string is kept as given.
      StatusField = ReferenceEquals(strLabel1, null)
                    ? StringResources.formConfirm_Default_Status
                    : strLabel1;
      // Assigning through the Icon1 setter rather than the field ensures Bitmap1 is built during
      // construction.
      Icon1 = ReferenceEquals(roIcon1, null) ? SystemIcons.Exclamation : roIcon1;
    }

    #endregion

    #region  Properties

    /// <summary>
    /// (RW) Confirm form title (caption).
    /// </summary>
    public string FormTitle
    {
      get;
      set;
    }

    /// <summary>
    /// (RW) Message field.
    /// </summary>
    public string MessageField
    {
      get;
      set;
    }

    /// <summary>
    /// (RW) Status field.
    /// </summary>
    public string StatusField
    {
      get;
      set;
    }

    /// <summary>
    /// (RO) Bitmap derived from Icon1.
    /// </summary>
    public Bitmap Bitmap1
    {
      get { return m_roBitmap1; }
    }

    /// <summary>
    /// (RW) System Icon.
    /// </summary>
    public Icon Icon1
    {
      get { return m_roIcon1; }
      set {
        m_roIcon1 = value;
        // The bitmap is rebuilt on every set. DrawIcon draws the icon at its own size from the
        // top-left corner, so only a 32x32 region is kept.
        m_roBitmap1 = new Bitmap(32, 32);
        Graphics roGraphics = Graphics.FromImage(m_roBitmap1);
        roGraphics.DrawIcon(m_roIcon1, 0, 0);
        roGraphics.Dispose();
      }
    }

    #endregion
  }
}
