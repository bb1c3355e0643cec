// Part of EllaVan.ChangeReporterProviderInterfaces, written from the provider that reads it (155
// ChangeReporterProvider.Update): the names of the console's actions on many managed objects at once,
// as a provider compares them with UpdateEventArgs.UpdateActionReference.ToString().
namespace EllaVan.ChangeReporterProviderInterfaces
{
    public static class MassUpdates
    {
        public static string DisableScheduleTask()
        {
            return UpdateActionReference.DisableScheduleTask.ToString();
        }

        public static string EnableTaskScheduler()
        {
            return UpdateActionReference.EnableTaskScheduler.ToString();
        }
    }
}
