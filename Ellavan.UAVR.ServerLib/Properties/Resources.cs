// The strongly typed resources Ellavan.UAVR.ServerLib.Properties.Resources (missing from the tree), read from Resources.resx beside this
// file; the names are the ones its callers use.
namespace Ellavan.UAVR.ServerLib.Properties
{
    public static class Resources
    {
        static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Ellavan.UAVR.ServerLib.Properties.Resources", typeof(Resources).Assembly));

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string ActivityRecordsUploader_GetActivityRecordNode_Currupted_log_record_found => ResourceManager.GetString("ActivityRecordsUploader_GetActivityRecordNode_Currupted_log_record_found", Culture);

        public static string StartServiceTask_EnsureExecute => ResourceManager.GetString("StartServiceTask_EnsureExecute", Culture);

        public static string SessionImporter_Import_Cannot_transfer_data_to_Ellavan_Auditor_Server__Data_for_one_video_record_is_lost => ResourceManager.GetString("SessionImporter_Import_Cannot_transfer_data_to_Ellavan_Auditor_Server__Data_for_one_video_record_is_lost", Culture);
    }
}
