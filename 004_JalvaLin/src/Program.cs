/*
 * Runs the process as a Windows service host with a single WebAppService passed to
 * ServiceBase.Run.
 */
using System.ServiceProcess;

namespace JalvaLin
{
    static class Program
    {
        /// <summary>
        /// Main entry point.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new WebAppService() 
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
