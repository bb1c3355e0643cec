/*
 * Pairs the common settings with one scope's settings. Both are fixed at construction and
 * read-only afterwards, and MaapiExchangeSettings builds on this class.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.O365.AzureAd.ConfigurationDataModel
{
    public class BaseSettings
    {
        private readonly CommonSettings _commonSettings;
        private readonly ScopeCommonSettings _scopeSettings;

        public BaseSettings(CommonSettings commonSettings, ScopeCommonSettings scopeSettings)
        {
            _commonSettings = commonSettings;
            _scopeSettings = scopeSettings;
        }

        public CommonSettings CommonSettings
        {
            get { return _commonSettings; }
        }

        public ScopeCommonSettings ScopeSettings
        {
            get { return _scopeSettings; }
        }
    }
}
