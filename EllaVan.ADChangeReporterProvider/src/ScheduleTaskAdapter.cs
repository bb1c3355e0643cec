/*
 * Implements the schedule-task command-line interface by delegating to a newly created
 * TaskInfoSettingsManager, handing it a new ADCRTaskInfoMapper together with the caller's proxy
 * and the unchanged task parameter string.
 */
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;

using ProviderConfigFileLib;

namespace EllaVan.ADChangeReporterProvider
{
    public class ScheduleTaskAdapter : IScheduleTaskCommandLineCreator
    {
        #region IScheduleTaskCommandLineCreator Members

        public string CreateTaskScheduleCommandLine(IChangeReporterProviderClientProxy clientProxy, string strTaskParameters)
        {
            TaskInfoSettingsManager scheduleInfoSettings = new TaskInfoSettingsManager();

            return scheduleInfoSettings.CreateTaskScheduleCommandLine(new ADCRTaskInfoMapper(), clientProxy, strTaskParameters);
        }

        #endregion
    }
}
