using System;

namespace LtfsCmdUnformat
{
    class Program
    {
        /// <summary>
        /// The status from Run becomes the process exit code, so 0 means success.
        /// </summary>
        static void Main(string[] args)
        {
            // Build command instance
            CUnformatCmd command = new CUnformatCmd();

            // Run command
            Int32 iRet = command.Run(args);

            // Return value
            Environment.Exit(iRet);
        }
    }
}
