// The strongly typed resources UAVRServer.Properties.Resources (missing from the tree), read from Resources.resx beside this
// file; the names are the ones its callers use.
namespace UAVRServer.Properties
{
    internal static class Resources
    {
        static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("UAVRServer.Properties.Resources", typeof(Resources).Assembly));

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string Identified => ResourceManager.GetString("Identified", Culture);

        internal static string UnIdentified => ResourceManager.GetString("UnIdentified", Culture);

        internal static string Duplicate => ResourceManager.GetString("Duplicate", Culture);

        internal static string Disabled => ResourceManager.GetString("Disabled", Culture);

        internal static string Outdated => ResourceManager.GetString("Outdated", Culture);

        internal static string Running => ResourceManager.GetString("Running", Culture);

        internal static string InstallationPending => ResourceManager.GetString("InstallationPending", Culture);

        internal static string InstallationFailed => ResourceManager.GetString("InstallationFailed", Culture);

        internal static string UnInstallationPending => ResourceManager.GetString("UnInstallationPending", Culture);

        internal static string UnInstallationFailed => ResourceManager.GetString("UnInstallationFailed", Culture);

        internal static string UnInstallationComplete => ResourceManager.GetString("UnInstallationComplete", Culture);

        internal static string UpgradePending => ResourceManager.GetString("UpgradePending", Culture);

        internal static string UpgradeFailed => ResourceManager.GetString("UpgradeFailed", Culture);
    }
}
