/*
 * Builds collector event loggers for a managed object. The provider type picks the event log
 * source from a fixed table and a record filter from ServiceRecordFilterFactory, and a GUID
 * overload first maps an audit system to its provider type.
 */
namespace Ellavan.ADA.Common.EventLogging
{
    using System;
    using System.Collections.Generic;
    using Ellavan.Auditing.Services.EllaVanEventLog;
    using Ellavan.Auditing.Services.EllavanLogging;


    using Common.Logging;
    using Ellavan.ADA.Common.Resources;

    public static class EllavanEventLoggerFactory
    {
        private static readonly Dictionary<ChangeProviderType, string> EventLogs = new Dictionary<ChangeProviderType, string>
        {
            {ChangeProviderType.ActiveDirectory,  ADCR_RESOURCES.AD_SYSTEM_HEALTH_SOURCE},
            {ChangeProviderType.GroupPolicy, ADCR_RESOURCES.GP_SYSTEM_HEALTH_SOURCE},
            {ChangeProviderType.ExchangeServers, ADCR_RESOURCES.EX_SYSTEM_HEALTH_SOURCE}
        };

        public static ICollectorEventLogger GetEllavanEventLogger(string managedObject, ChangeProviderType provider)
        {
            var filter = ServiceRecordFilterFactory.GetEllavanEventLoggerFilter(provider, managedObject);
            // The dictionary indexer throws KeyNotFoundException for any provider type other than
            // the three in EventLogs.
            return new CollectorEventLogger(managedObject, EventLogs[provider], filter.Filter, _ => true);
        }

        public static ICollectorEventLogger GetEllavanEventLogger(string managedObject, Guid auditSystem)
        {
            ChangeProviderType providerType;
            // An audit system GUID not found in the lookup falls back to ActiveDirectory.
            if (!ProviderTypeLookup.ProviderTypesByGuid.TryGetValue(auditSystem, out providerType))
                providerType = ChangeProviderType.ActiveDirectory;

            return GetEllavanEventLogger(managedObject, providerType);
        }

    }

}
