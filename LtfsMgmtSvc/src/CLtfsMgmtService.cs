/*
 * The management service: hosts CMgmtServer, which serves the commands, dialogs and the auto-mount
 * service. Starting the service opens the server; stopping it or shutting the system down closes
 * it.
 */
using System.ServiceProcess;
using LtfsMgmtLib.Server;

namespace LtfsMgmtSvc
{
    public class CLtfsMgmtService : ServiceBase
    {
        public CLtfsMgmtService()
        {
            this.ServiceName = "LtfsMgmtSvc";
            this.CanShutdown = true;
        }

        protected override void OnStart(string[] astrArgs)
        {
            CMgmtServer.Open();
        }

        protected override void OnStop()
        {
            CMgmtServer.Close();
        }

        protected override void OnShutdown()
        {
            CMgmtServer.Close(true);
        }

        public static void Main()
        {
            ServiceBase.Run(new CLtfsMgmtService());
        }
    }
}
