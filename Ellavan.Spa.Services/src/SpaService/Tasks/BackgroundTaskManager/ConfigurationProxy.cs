/*
 * Proxies a managed-object configuration, keeps a health data writer, and rejects a null common
 * configuration before passing it on.
 */
using System;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager
{
    internal class ConfigurationProxy : ManagedObjectConfigurationProxy
    {
        private readonly IDataSetWriter<LogEventInfo> _healthProvider;

        public ConfigurationProxy(IManagedObjectConfiguration configuration, IDataSetWriter<LogEventInfo> healthProvider)
            : base(configuration)
        {
            _healthProvider = healthProvider;
        }

        /// <summary>
        /// A null configuration throws ArgumentNullException here, so the base never receives it.
        /// </summary>
        protected override void SetCommonConfiguration(CommonConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(@"configuration");
            }

            base.SetCommonConfiguration(configuration);
        }
    }
}
