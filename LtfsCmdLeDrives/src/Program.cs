/*
 * Runs the drives command on the arguments and exits with its status.
 */
using System;

namespace LtfsCmdLeDrives
{
    internal class Program
    {
        private static void Main ( string[] args )
        {
            var cmd = new CLeDrivesCmd();
            int status = cmd.Run(args);
            Environment.Exit(status);
        }
    }
}
