/*
 * Parses the command line to either list the rollback points of an LTFS drive or roll the drive
 * back to a chosen generation, and exits with the resulting code. Main hands the arguments to
 * CRollbackCmd.Run and passes its return value to Environment.Exit. The option handlers registered
 * in SetupArgParser share three fields that fix the mode, and later options are checked against
 * what earlier ones set. ExecuteCmd then reads m_flgListOnly to choose the listing path or the
 * rollback path. Both paths first call PrepareRollback on the drive letter; the listing path then
 * calls CancelRollback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LtfsCmdLib;
using LtfsMgmtRes.Properties;
using LtfsApi10;

namespace LtfsCmdRollback
{
    class Program
    {
        //************************************************************
        // メインメソッド
        //************************************************************
        static void Main(string[] args)
        {
            CRollbackCmd cmdRollback = new CRollbackCmd();
            int nRet = cmdRollback.Run(args);
            // The value from Run, such as a nonzero result from PrepareRollback or
            // PerformRollback, becomes the process exit code.
            Environment.Exit(nRet);
        }
    }

    //************************************************************
    // LTFS Rollback コマンドクラス
    //************************************************************
    public class CRollbackCmd : CLtfsCmd
    {
        /// <summary>
        /// -1 means no generation has been accepted yet; HandleArg_L and HandleArg_E test the sign
        /// of this value to detect whether G came first.
        /// </summary>
        protected int m_nRollbackGeneration = -1;
        protected bool m_flgListOnly = false;
        protected bool m_flgErageRecentGenerations = false;

        //============================================================
        // Rollback コマンドのヘルプテキスト
        //============================================================
        public override IEnumerable<string> HelpText
        {
            get
            {
                // One entry per help line, in display order: summary, syntax with the command
                // name, then description.
                return new string[] 
                {
                    GetHelpLine(StringResources.cmdRollback_Help_Summary),
                    GetHelpLine(StringResources.cmdRollback_Help_Syntax, CmdName),
                    GetHelpLine(StringResources.cmdRollback_Help_Description),
                };
            }
        }

        //============================================================
        // 引数解析デリゲートメソッド
        //============================================================
        public bool HandleArg_L(string strOpt, IEnumerable<string> astrVal)
        {
            bool flgRC = false;

            if( base.HandleArg_OptNoVal(strOpt, astrVal) )
            {
                // L is refused once G has stored a generation, so listing and rolling back to a
                // generation cannot be combined.
                if( 0 <= m_nRollbackGeneration )
                {
                    string strArg = base.MakeArg(strOpt, astrVal);
                    base.ArgErrMsgs.Add(string.Format(MessageResources.LTFS60240E, strArg.Trim()));
                }
                else
                {
                    m_flgListOnly = true;
                    flgRC = true;
                }
            }

            return flgRC;
        }
        public bool HandleArg_E(string strOpt, IEnumerable<string> astrVal)
        {
            bool flgRC = false;

            if (base.HandleArg_OptNoVal(strOpt, astrVal))
            {
                // E is accepted only after a successful G and never with L, so E placed before G
                // on the command line is reported as an error.
                if( (m_flgListOnly == true) || (m_nRollbackGeneration < 0) )
                {
                    string strArg = base.MakeArg(strOpt, astrVal);
                    base.ArgErrMsgs.Add(string.Format(MessageResources.LTFS60240E, strArg.Trim()));
                }
                else
                {
                    m_flgErageRecentGenerations = true;
                    flgRC = true;
                }
            }

            return flgRC;
        }
        public bool HandleArg_G(string strOpt, IEnumerable<string> astrVal)
        {
            bool flgRC = false;

            // G needs exactly one value made only of ASCII digits, so "-3" or "1,2" fail here, and
            // G after L is rejected.
            if(
                ( 1 == astrVal.Count() ) &&
                ( m_flgListOnly != true ) &&
                ( Regex.IsMatch(astrVal.ElementAt(0), @"^[0-9]+$") )
            )
            {
                try
                {
                    // "007" converts to 7; a digit string beyond Int32.MaxValue, such as
                    // "99999999999", makes Convert.ToInt32 throw.
                    m_nRollbackGeneration = Convert.ToInt32(astrVal.ElementAt(0));
                    flgRC = true;
                }
                catch(Exception)
                {
                    // The failed value is cleared so a later E still sees no generation and is
                    // rejected.
                    m_nRollbackGeneration = -1;
                }
            }

            // Every rejected form of G, whether a bad count, L already set or a conversion
            // failure, adds the same LTFS60240E message.
            if (flgRC != true)
            {
                string strArg = base.MakeArg(strOpt, astrVal);
                base.ArgErrMsgs.Add(string.Format(MessageResources.LTFS60240E, strArg.Trim()));
            }

            return flgRC;
        }

        //============================================================
        // 引数解析クラスの初期化
        //============================================================
        public override void SetupArgParser()
        {
            base.ArgParser.SetArgHandler( "E", new DArgHandler(HandleArg_E) );
            base.ArgParser.SetArgHandler( "G", new DArgHandler(HandleArg_G) );
            base.ArgParser.SetArgHandler( "L", new DArgHandler(HandleArg_L) );
            // The empty key handles an argument that carries no option name, which the base class
            // reads as the drive letter.
            base.ArgParser.SetArgHandler( "", new DArgHandler(base.HandleArg_DriveLetterOnly) );
        }

        //============================================================
        // ロールバック処理
        //============================================================
        protected override int ExecuteCmd()
        {
            // Without L the rollback path runs and uses whatever generation and erase flag the
            // handlers stored.
            int nRet = (true == m_flgListOnly) ? this.ExecuteCmd_PrepareRollback() : this.ExecuteCmd_PerformRollback();
            return nRet;
        }

        //============================================================
        // ロールバック先生成世代リスト取得処理
        //============================================================
        protected int ExecuteCmd_PrepareRollback()
        {
            int nRC = 0;

            // ロールバック準備
            nRC = base.PrepareRollback(m_strDriveLetter);

            // ロールバック先世代リストの取得
            if( 0 == nRC )
            {
                string strLineFormat = StringResources.cmdRollback_Line_Format;
                // The same format string is used for the header and for each row, so the columns
                // line up.
                string strLine = string.Format(strLineFormat, StringResources.cmdRollback_Header_Generations, StringResources.cmdRollback_Header_DateTime);

                // ヘッダーの表示
                Console.WriteLine(strLine);
                Console.WriteLine(StringResources.cmdRollback_Header_Separator);

                // ロールバック先世代リストの表示
                foreach(CLtfsRollbackPoint rp in base.RollbackPoints)
                {
                    strLine = string.Format(strLineFormat, rp.Generation, rp.DateTime);
                    Console.WriteLine(strLine);
                }

                // ロールバック処理のキャンセル
                base.CancelRollback(m_strDriveLetter);
            }

            return nRC;
        }

        //============================================================
        // ロールバック処理
        //============================================================
        protected int ExecuteCmd_PerformRollback()
        {
            int nRC = 0;

            // ロールバック準備
            nRC = base.PrepareRollback(m_strDriveLetter);

            // ロールバック実行
            if(0 == nRC)
            {
                // Runs only after a successful PrepareRollback; its result replaces the
                // preparation result as the return code.
                nRC = base.PerformRollback(m_strDriveLetter, m_nRollbackGeneration, m_flgErageRecentGenerations);
            }

            return nRC;
        }
    }
}
