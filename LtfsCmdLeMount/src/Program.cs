using System;

namespace LtfsCmdLeMount
{
    // collection of entrance to the LTFS API functionality
    class Program
    {
        //-----------------------------------------------------------------------
        //  町 Methods
        //-----------------------------------------------------------------------

        /// <summary>
        /// Application entry point to perform re-direction of the execution to the appropriate one
        /// </summary>
        /// <param name="args">application input arguments</param>
        static void Main(string[] args)
        {
            CLeMountCmd cmdObj = new CLeMountCmd();
            int nStatus;

            nStatus = cmdObj.Run(args);
            Environment.Exit(nStatus);
        }

    } // class Program 
}
