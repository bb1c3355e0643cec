using System.ServiceProcess;

namespace AccessInformationCenter.Service
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new TaskService()
            };
            // Blocks until the services stop. The process must be started by the Service Control
            // Manager.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
