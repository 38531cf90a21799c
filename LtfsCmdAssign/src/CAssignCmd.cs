using System.Collections.Generic;
using LtfsCmdLib;
using LtfsMgmtRes.Properties;

namespace LtfsCmdAssign
{
    /// <summary>
    /// Ltfsmgtcmdassign host command line execute class.
    /// </summary>
    public class CAssignCmd : CLtfsCmd
    {
        /// <summary>
        /// Setup argument parse handler.
        /// </summary>
        public override void SetupArgParser()
        {
            // Registers the handler under an empty option name, so positional arguments go to
            // HandleArg_DriveLetterAndDriveAddress rather than to a named switch.
            this.ArgParser.SetArgHandler("", this.HandleArg_DriveLetterAndDriveAddress);
        }

        /// <summary>
        /// Show help message.
        /// </summary>
        /// <remarks>
        /// Same as command line option "-h".
        /// </remarks>
        public override IEnumerable<string> HelpText
        {
            get
            {
                // A new array is built on every get, and the lines come out in this order:
                // summary, syntax with the command name, then the description.
                string[] strHelpTextLines = {
                    this.GetHelpLine(StringResources.cmdAssign_Help_Summary),
                    this.GetHelpLine(StringResources.cmdAssign_Help_Syntax, this.CmdName),
                    this.GetHelpLine(StringResources.cmdAssign_Help_Description, "LtfsCmdDrives"),          // LtfsCmdDrives is lib name.
                };

                // Callers see only IEnumerable, so the array should be treated as read-only.
                return strHelpTextLines;
            }
        }

        /// <summary>
        /// Help drive address whether IsDriveAdressRequired property value required.
        /// </summary>
        public override bool IsDriveAddressRequired
        {
            // Always true, so the base class requires a drive address before ExecuteCmd runs.
            get { return true; }
        }

        /// <summary>
        /// Execute the assign command.
        /// </summary>
        /// <returns>
        /// Result code of the assign.
        /// </returns>
        protected override int ExecuteCmd()
        {
            // Execute assign.
            return (this.Assign(m_strDriveLetter, m_strDriveAddress));
        }
    }
}
