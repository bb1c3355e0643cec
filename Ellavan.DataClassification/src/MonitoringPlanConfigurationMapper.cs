// Missing from the tree; written from its caller (DdcUserConfigurationProvider.CreateMonitoringPlanConfiguration)
// and the types it is handed: the auditor's SQL connection, the data source type this service
// supports and the item types it can classify.
using System;
using System.Linq;

namespace Ellavan.DataClassification
{
    /// <summary>
    /// Fits the monitoring plans read from the store to one data-classification service: each plan's
    /// database gets the auditor's SQL Server (the store holds only the database name), data sources
    /// of another type are disabled, and only the item types the service supports are kept.
    /// </summary>
    public class MonitoringPlanConfigurationMapper
    {
        private readonly Connection _connection;
        private readonly Guid _supportedDataSourceType;
        private readonly IDdcSupportedMonitoringPlanItemTypes _supportedMonitoringPlanItemTypes;

        public MonitoringPlanConfigurationMapper(Connection connection, Guid supportedDataSourceType,
            IDdcSupportedMonitoringPlanItemTypes supportedMonitoringPlanItemTypes)
        {
            _connection = connection;
            _supportedDataSourceType = supportedDataSourceType;
            _supportedMonitoringPlanItemTypes = supportedMonitoringPlanItemTypes;
        }

        public MonitoringPlanConfiguration DisableMonitoringPlans(MonitoringPlanConfiguration configuration)
        {
            var plans = configuration.MonitoringPlans.ToList();
            foreach (var plan in plans)
            {
                if (plan.Database != null && string.IsNullOrEmpty(plan.Database.SqlServer))
                    plan.Database.SqlServer = _connection.SqlServer;

                var dataSources = (plan.DataSources ?? Enumerable.Empty<MonitoringPlanDataSource>()).ToList();
                foreach (var dataSource in dataSources)
                {
                    if (dataSource.Type != _supportedDataSourceType)
                        dataSource.Enabled = false;
                    dataSource.Items = (dataSource.Items ?? Enumerable.Empty<MonitoringPlanItem>())
                        .Where(item => _supportedMonitoringPlanItemTypes.HasSupportedItemType(item.Type))
                        .ToList();
                }
                plan.DataSources = dataSources;
            }
            return new MonitoringPlanConfiguration { MonitoringPlans = plans };
        }
    }
}
