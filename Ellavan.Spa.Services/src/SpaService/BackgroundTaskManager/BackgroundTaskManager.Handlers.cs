// The handlers of the timer tasks that SynchronizeTask and ScheduleConfigurationTask schedule (the
// other half of BackgroundTaskManager, beside it): each runs its task and then schedules the next
// run, which is how the chains reschedule themselves.
namespace Ellavan.Spa.Services.SpaService.BackgroundTaskManager
{
  internal sealed partial class BackgroundTaskManager
  {
    /// <summary>One scheduled synchronization; the next one is scheduled whatever this one did.</summary>
    private void SynchronizeTaskHandler()
    {
      try
      {
        RunSynchronizeTaskCore(parametersWrapper.Get().HealthProvider, false, false);
      }
      finally
      {
        SynchronizeTask();
      }
    }

    /// <summary>One scheduled configuration pass (only a changed configuration is synchronized); then the next is scheduled.</summary>
    private void ConfigurationTaskHandler()
    {
      try
      {
        RunConfigurationTaskCore(true, false, parametersWrapper.Get().HealthProvider, false);
      }
      finally
      {
        ScheduleConfigurationTask();
      }
    }
  }
}
