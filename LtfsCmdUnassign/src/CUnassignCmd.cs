/*
 * Defines the unassign command on the shared command base: it builds its help lines from string
 * resources, registers one argument handler, and runs the unassign operation.
 */
using System.Collections.Generic;
using LtfsCmdLib;
using LtfsMgmtRes.Properties;

namespace LtfsCmdUnassign
{
    public class CUnassignCmd : CLtfsCmd
    {
        /// <summary>
        /// ヘルプテキスト
        /// </summary>
        public override IEnumerable<string> HelpText
        {
            get
            {
                // Three help lines: summary, syntax, description; only the syntax line is
                // formatted with CmdName.
                string[] strHelp = new string[] {
                    GetHelpLine(StringResources.cmdUnassign_Help_Summary),
                    GetHelpLine(StringResources.cmdUnassign_Help_Syntax, CmdName),
                    GetHelpLine(StringResources.cmdUnassign_Help_Description)
                };

                return strHelp;
            }
        }

        /// <summary>
        /// コマンドライン引数をセットアップ
        /// </summary>
        public override void SetupArgParser()
        {
            // The empty key registers HandleArg_DriveLetterOnly for an argument given without an
            // option name.
            ArgParser.SetArgHandler("", new DArgHandler(HandleArg_DriveLetterOnly));
        }

        /// <summary>
        /// コマンドを実行する
        /// </summary>
        protected override int ExecuteCmd() 
        {
            // Passes the base-class field m_strDriveLetter to Unassign and returns its result
            // unchanged.
            return Unassign(this.m_strDriveLetter);
        }
    }
}
