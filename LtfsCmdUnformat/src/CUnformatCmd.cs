/*
 * Implements an unformat command. The "E" and "LW" handlers set eject and long-erase flags on a
 * shared option object, and a handler registered under an empty key is bound to the drive-letter
 * handler. ExecuteCmd passes the drive letter and that option object to Unformat, then prints a
 * completion label and the results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LtfsCmdLib;
using LtfsApi10;
using LtfsMgmtRes.Properties;

namespace LtfsCmdUnformat
{
    public class CUnformatCmd : CLtfsCmd
    {
        // ****************
        // Member variables
        // ****************

        protected CLtfsUnformatOption m_roUnformatOption = new CLtfsUnformatOption();



        // *******************
        // Argument definition
        // *******************

        public override IEnumerable<string> HelpText
        {
            get
            {
                return new string[]
                {
                    GetHelpLine(StringResources.cmdUnformat_Help_Summary),
                    GetHelpLine(StringResources.cmdUnformat_Help_Syntax, CmdName),
                    GetHelpLine(StringResources.cmdUnformat_Help_Description)
                };
            }
        }

        /// <summary>
        /// Sets EjectAfterFormat only when the base no-value check accepts the option, and returns
        /// that check's result to the parser either way.
        /// </summary>
        public bool HandleArg_E(string strOpt, IEnumerable<string> astrVal)
        {
            Boolean bRet = this.HandleArg_OptNoVal(strOpt, astrVal);

            if (bRet == true)
            {
                // Set up values
                m_roUnformatOption.EjectAfterFormat = true;
            }

            return bRet;
        }


        /// <summary>
        /// Follows the same pattern as HandleArg_E, setting LongErase instead.
        /// </summary>
        public bool HandleArg_LW(string strOpt, IEnumerable<string> astrVal)
        {
            Boolean bRet = this.HandleArg_OptNoVal(strOpt, astrVal);

            if (bRet == true)
            {
                // Set up values
                m_roUnformatOption.LongErase = true;
            }

            return bRet;
        }

        public override void SetupArgParser()
        {
            ArgParser.SetArgHandler("E", HandleArg_E);
            ArgParser.SetArgHandler("LW", HandleArg_LW);
            ArgParser.SetArgHandler("", HandleArg_DriveLetterOnly);
        }

        // ********************
        // Command execution
        // ********************
        
        protected override Int32 ExecuteCmd()
        {
            Int32 iRet = Unformat(m_strDriveLetter, m_roUnformatOption);

            // A nonzero status from Unformat is returned unchanged, so neither the completion
            // label nor any results are printed.
            if (iRet != 0)
            {
                return iRet;
            }

            Console.WriteLine(StringResources.formComplete_Unformat_Label1);

            // Prints each entry of OperationResult.Results with ToString, one per line, after the
            // label.
            foreach (object o in OperationResult.Results)
            {
                Console.WriteLine(o.ToString());
            }

            return iRet;
        }


    }
}
