/*
 * Supplies the risk assessment proxy settings by re-reading the common configuration on each Get,
 * falling back to fixed defaults when that read fails.
 */
using System;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;
// using Ellavan.Spa.Common.Utils; (Ellavan.Spa.Common.Utils is a class; Throw stands in 055, see GlobalUsings.cs)

namespace Ellavan.Spa.Common.Sit.RiskAssessmentService
{
    internal class RiskAssessmentProxySettingsProvider : IProvider<RiskAssessmentProxySettings>
    {
        private readonly IProvider<CommonConfiguration> commonConfigurationProvider;
        private readonly RiskAssessmentProxySettings defaultSettings;

        public RiskAssessmentProxySettingsProvider(IProvider<CommonConfiguration> commonConfigurationProvider, RiskAssessmentProxySettings defaultSettings)
        {
            // Both dependencies pass through Throw.IfNullElseReturn before being stored, and Get
            // then uses them without further checks.
            this.commonConfigurationProvider = Throw.IfNullElseReturn<IProvider<CommonConfiguration>>(commonConfigurationProvider, Ellavan.Spa.Common.Sit.Properties.Resources.CommonConfigurationGetterAsArgumentFailure);
            this.defaultSettings = Throw.IfNullElseReturn<RiskAssessmentProxySettings>(defaultSettings, Ellavan.Spa.Common.Sit.Properties.Resources.DefaultRiskAssessmentProxySettingsAsArgumentFailure);
        }

        public RiskAssessmentProxySettings Get()
        {
            CommonConfiguration configuration;
            Exception error;
            // The error from a failed TryGet is discarded, so in that case the caller sees only
            // the defaults.
            if (this.commonConfigurationProvider.TryGet(out configuration, out error))
            {
                // On success the configured ProxySettings are returned as they are, with no merge
                // with the defaults.
                return configuration.RiskAssessmentConfiguration.ProxySettings;
            }

            return this.defaultSettings;
        }
    }
}
