/*
 * Reads the state-in-time session dates held in the reporting database for a container. A factory
 * delegate supplied at construction creates a database manager on each call.
 * ReadItemDatabaseSessions returns an empty array when reporting or state-in-time is disabled.
 * Otherwise it validates the database version, stores the zero session date and existence in
 * properties, and returns the zero session, when present, followed by the other sessions converted
 * to UTC.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.ExchangeOnline.StateInTime.Synchronization
{
    public class AuditDatabaseSnapshotService
    {
        private readonly Func<CommonContainerConfiguration, ExchangeOnlineDatabaseManager> _confRepGeneralCreator;
        private DateTime _zeroSessionDateTime;
        private bool _zeroSessionExists;

        public AuditDatabaseSnapshotService(Func<CommonContainerConfiguration, ExchangeOnlineDatabaseManager> confRepGeneralCreator)
        {
            _confRepGeneralCreator = confRepGeneralCreator;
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

        public event EventHandler<DatabaseSessionEventArgs> DatabaseSessionUploaded;
        public event EventHandler<DatabaseSessionEventArgs> DatabaseSessionDeleted;

        public IEnumerable<DateTime> ReadItemDatabaseSessions(CommonContainerConfiguration configuration)
        {
            // The manager is created before the enabled check, so the factory runs even when an
            // empty result is returned.
            var dbManager = _confRepGeneralCreator(configuration);

            if (!configuration.ReportingSettings.Enabled || !configuration.AuditSystemSettings.StateInTimeSettings.Enabled)
            {
                return Array.Empty<DateTime>();
            }

            DatabaseValidator.ValidateDatabaseVersion(configuration);

            // These properties change only on the enabled path, so a disabled call leaves the
            // values of the previous call.
            ZeroSessionDateTime = dbManager.GetZeroSessionDateTime();
            ZeroSessionExists = dbManager.ZeroSessionExists();
            var availableSessions = new List<DateTime>();
            if (ZeroSessionExists)
            {
                availableSessions.Add(ZeroSessionDateTime);
            }

            // Only these dates go through ToUniversalTime; the zero session date is added as read.
            availableSessions.AddRange(dbManager.GetAvailableSessionsDateTime().Select(x => x.SessionDate.ToUniversalTime()));

            return availableSessions;
        }
    }
}
