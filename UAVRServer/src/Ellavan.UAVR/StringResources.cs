// The strongly typed resources Ellavan.UAVR.StringResources (missing from the tree), read from StringResources.resx beside this
// file; the names are the ones its callers use.
namespace Ellavan.UAVR
{
    internal static class StringResources
    {
        static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Ellavan.UAVR.StringResources", typeof(StringResources).Assembly));

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string UpdateMOConfig => ResourceManager.GetString("UpdateMOConfig", Culture);

        internal static string ImpersonateStorageCheck => ResourceManager.GetString("ImpersonateStorageCheck", Culture);

        internal static string StorageNotFoundAutoCreate => ResourceManager.GetString("StorageNotFoundAutoCreate", Culture);

        internal static string UnableToCreateStorageMOConfig => ResourceManager.GetString("UnableToCreateStorageMOConfig", Culture);

        internal static string ImpersonatedStoragePass => ResourceManager.GetString("ImpersonatedStoragePass", Culture);

        internal static string UpdatingMOConfigCompleted => ResourceManager.GetString("UpdatingMOConfigCompleted", Culture);

        internal static string StartingTasks => ResourceManager.GetString("StartingTasks", Culture);

        internal static string NoDataUploadTasksLookingToCreate => ResourceManager.GetString("NoDataUploadTasksLookingToCreate", Culture);

        internal static string DataUploadTaskFoundJustChangeNextTask => ResourceManager.GetString("DataUploadTaskFoundJustChangeNextTask", Culture);

        internal static string NoRetentionTaskLookingToCreate => ResourceManager.GetString("NoRetentionTaskLookingToCreate", Culture);

        internal static string RetentionTaskFoundJustChangeNextTask => ResourceManager.GetString("RetentionTaskFoundJustChangeNextTask", Culture);

        internal static string NoMailReportTaskFoundLookingToCreate => ResourceManager.GetString("NoMailReportTaskFoundLookingToCreate", Culture);

        internal static string MailReportFoundJustChangeNextTask => ResourceManager.GetString("MailReportFoundJustChangeNextTask", Culture);

        internal static string CompletedTasks => ResourceManager.GetString("CompletedTasks", Culture);

        internal static string ManagedObjectRefreshComputerSource => ResourceManager.GetString("ManagedObjectRefreshComputerSource", Culture);

        internal static string NotConfiguredMoNothingToDo => ResourceManager.GetString("NotConfiguredMoNothingToDo", Culture);

        internal static string ProblemRefreshMonitoredComputers => ResourceManager.GetString("ProblemRefreshMonitoredComputers", Culture);

        internal static string LoadingOmitListFile => ResourceManager.GetString("LoadingOmitListFile", Culture);

        internal static string OmittingComputersOfManagedObject => ResourceManager.GetString("OmittingComputersOfManagedObject", Culture);

        internal static string NotConfiguredMonitoredObjectUpdateStatuseSkipping => ResourceManager.GetString("NotConfiguredMonitoredObjectUpdateStatuseSkipping", Culture);

        internal static string DuplicateAgentInstance => ResourceManager.GetString("DuplicateAgentInstance", Culture);
    }
}
