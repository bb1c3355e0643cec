// The strongly typed resources UAVR.Common.Helpers.StringResources (missing from the tree), read from StringResources.resx beside this
// file; the names are the ones its callers use.
namespace UAVR.Common.Helpers
{
    public static class StringResources
    {
        static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("UAVR.Common.Helpers.StringResources", typeof(StringResources).Assembly));

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string Failed => ResourceManager.GetString("Failed", Culture);

        public static string ComputerStatusAgentNeedsUpdate => ResourceManager.GetString("ComputerStatusAgentNeedsUpdate", Culture);

        public static string ComputerStatusReconnecting => ResourceManager.GetString("ComputerStatusReconnecting", Culture);

        public static string ComputerStatusStopped => ResourceManager.GetString("ComputerStatusStopped", Culture);

        public static string Running => ResourceManager.GetString("Running", Culture);

        public static string Starting => ResourceManager.GetString("Starting", Culture);

        public static string UpdateRequired => ResourceManager.GetString("UpdateRequired", Culture);

        public static string Updating => ResourceManager.GetString("Updating", Culture);
    }
}
