/*
 * Entry point: runs the unassign command on the raw arguments and exits with Run's return value.
 */
using System;


namespace LtfsCmdUnassign
{
    class Program
    {
        /// <summary>
        /// メイン関数(コマンド実行)
        /// </summary>
        static void Main(string[] args)
        {
            CUnassignCmd cmd = new CUnassignCmd();
            int nRet = cmd.Run(args);
            System.Environment.Exit(nRet);
        }
    }
}
