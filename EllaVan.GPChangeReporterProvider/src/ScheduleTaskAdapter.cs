/*
 * Implements the scheduled-task command-line interface by handing each request to a
 * TaskInfoSettingsManager; the adapter itself keeps no fields or state between calls.
 */
using Microsoft.ManagementConsole;
using EllaVan;
using ProviderConfigFileLib;

namespace EllaVan.GPChangeReporterProvider
{
    public class ScheduleTaskAdapter : ChangeReporterProviderInterfaces.IScheduleTaskCommandLineCreator
    {
        public string CreateTaskScheduleCommandLine(ChangeReporterProviderInterfaces.IChangeReporterProviderClientProxy clientProxy, string strTaskParameters)
        {
            // A new manager is created on every call rather than kept in a field, so each call
            // gets its own instance.
            TaskInfoSettingsManager taskInfoSettingsManager = new TaskInfoSettingsManager();
            // Builds the command line through TaskInfoSettingsManager with a GPCRTaskInfoMapper,
            // passing the caller's parameters unchanged.
            return taskInfoSettingsManager.CreateTaskScheduleCommandLine(new GPCRTaskInfoMapper(), clientProxy, strTaskParameters);
        }
    }
}
