// The strongly typed resources UAVRServer.Properties.UavrServer.Constants (missing from the tree), read from Constants.resx beside this
// file; the names are the ones its callers use.
namespace UAVRServer.Properties.UavrServer
{
    internal static class Constants
    {
        static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("UAVRServer.Properties.UavrServer.Constants", typeof(Constants).Assembly));

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string ServiceStartInfo => ResourceManager.GetString("ServiceStartInfo", Culture);

        internal static string ServiceStartedInfo => ResourceManager.GetString("ServiceStartedInfo", Culture);

        internal static string ServiceStopInfo => ResourceManager.GetString("ServiceStopInfo", Culture);

        internal static string ServiceStopedInfo => ResourceManager.GetString("ServiceStopedInfo", Culture);

        internal static string ServerErrFacadeServiceInitializationFailed => ResourceManager.GetString("ServerErrFacadeServiceInitializationFailed", Culture);
    }
}
