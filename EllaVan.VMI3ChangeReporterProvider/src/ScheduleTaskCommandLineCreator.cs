// The command line of the provider's scheduled task (CRVM.exe), missing from the tree and written from
// its callers (ChangeReporterProvider.UpdateScheduleTask, ProviderScheduleTaskController.ScheduleTask):
// the managed object's name, as the other providers' engines take it.
using EllaVan.ChangeReporterProviderInterfaces;

namespace EllaVan.VMI3ChangeReporterProvider
{
    public class ScheduleTaskCommandLineCreator : IScheduleTaskCommandLineCreator
    {
        public string CreateTaskScheduleCommandLine(IChangeReporterProviderClientProxy clientProxy, string strTaskParameters)
        {
            return string.Format("\"{0}\"", clientProxy.ManagedObjectName);
        }
    }
}
