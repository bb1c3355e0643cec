/*
 * Bundle of host startup dependencies: audited system id, throttling period, license manager,
 * product info, log event factory and writer, configuration holders, and creation policies keyed
 * by HostItemKey for state-in-time and statistics collector service wrappers.
 */
using System;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.Config.Provider;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Sit.Host
{
    public interface IInitializationData
    {
        string AuditedSystemId { get; }        

        TimeSpan ThrottlingPeriod { get; }

        ILicenseManager LicenseManager { get; }

        IProductInfo ProductInfo { get; }
        
        IStateInTimeLogEventFactory StateInTimeLogEventFactory { get; }
        
        /// <summary>
        /// The only member with a setter; every other member is get-only.
        /// </summary>
        IDataSetWriter<LogEventInfo> LogWriter { get; set; }

        IConfigurationNodesHolder ConfigurationsNodeHolder { get;}

        IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> HostConfigurationManager { get;}

        IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> StateInTimeServiceFactory
        { get; }

        IContextCreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>, HostItemKey> 
            StatisticsCollectorServiceFactory
        { get; }      
    }
}
