/*
 * Produces the list of snapshot session times stored in the Azure AD audit database for a
 * configuration. The database manager comes from the injected factory. Its zero-session time and
 * existence flag are cached in the public properties as a side effect of each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.DatabaseServices;
using Ellavan.Common.StateInTimeUpload;

namespace Ellavan.O365.AzureAd.StateInTime
{
    internal class AuditDatabaseSnapshotService
    {
        private readonly Func<CommonContainerConfiguration, AzureDatabaseManager> _azureDatabaseManagerCreator;
        private DateTime _zeroSessionDateTime;
        private bool _zeroSessionExists;

        public AuditDatabaseSnapshotService(Func<CommonContainerConfiguration, AzureDatabaseManager> azureDatabaseManagerCreator)
        {
            _azureDatabaseManagerCreator = azureDatabaseManagerCreator;
        }

        public DateTime ZeroSessionDateTime
        {
            get { return _zeroSessionDateTime; }
            protected set { _zeroSessionDateTime = value; }
        }

        public bool ZeroSessionExists
        {
            get { return _zeroSessionExists; }
            protected set { _zeroSessionExists = value; }
        }

        public IEnumerable<DateTime> ReadItemDatabaseSessions(CommonContainerConfiguration configuration)
        {
            // The manager is created before the enabled check, so the factory runs even when the
            // result will be empty.
            var ntlogPluginManager = _azureDatabaseManagerCreator(configuration);

            if (!configuration.ReportingSettings.Enabled || !configuration.AuditSystemSettings.StateInTimeSettings.Enabled)
            {
                return Enumerable.Empty<DateTime>();
            }

            // Version validation runs before any session data is read.
            DatabaseValidator.ValidateDatabaseVersion(configuration);

            ZeroSessionDateTime = ntlogPluginManager.GetZeroSessionDateTime();
            ZeroSessionExists = ntlogPluginManager.ZeroSessionExists();

            var snapshotDateTimeList = new List<DateTime>();
            // The zero session, when present, comes first, and the available sessions follow,
            // converted to UTC. For example, a zero session plus two sessions gives three entries.
            if (ZeroSessionExists)
            {
                snapshotDateTimeList.Add(ZeroSessionDateTime);
            }
            snapshotDateTimeList.AddRange(ntlogPluginManager.GetAvailableSessionsDateTime().Select(session => session.SessionDate.ToUniversalTime()));
            
            return snapshotDateTimeList;
        }
    }
}
