/*
 * Start of the auto-mount service: runs CLtfsAutoMountService as a service.
 */
using System.ServiceProcess;

namespace LtfsAtMntSvc
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new CLtfsAutoMountService());
        }
    }
}
