using System;

namespace LtfsCmdAssign
{
    class Program
    {
        static void Main(string[] args)
        {
            CAssignCmd cCmd = new CAssignCmd();

            // Run's result becomes the process exit code.
            int iRet = cCmd.Run(args);

            // Exit command line by setting return code.
            System.Environment.Exit(iRet);
        }
    }
}
