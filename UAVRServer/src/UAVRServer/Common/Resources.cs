// The strongly typed resources UAVRServer.Common.Resources (missing from the tree), read from Resources.resx beside this
// file; the names are the ones its callers use.
namespace UAVRServer.Common
{
    internal static class Resources
    {
        static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("UAVRServer.Common.Resources", typeof(Resources).Assembly));

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string Debug_Acquire__0_computer => ResourceManager.GetString("Debug_Acquire__0_computer", Culture);

        internal static string Debug_Update__0__computerName => ResourceManager.GetString("Debug_Update__0__computerName", Culture);

        internal static string Releasing_computer__0__computerName => ResourceManager.GetString("Releasing_computer__0__computerName", Culture);
    }
}
