/*
 * Supplies raw strings from the application's appSettings section by key. A missing key comes back
 * as null, which the configuration reader treats as unset.
 */
namespace UAVR
{
    using System.Collections.Specialized;
    using System.Configuration;

    using UAVR.Common;

    internal class AppConfigProvider : IServerEngineConfigurationProvider
    {
        public string GetRawData(string configItemName)
        {
            NameValueCollection appSettings = ConfigurationManager.AppSettings;

            return appSettings[configItemName];
        }
    }
}
