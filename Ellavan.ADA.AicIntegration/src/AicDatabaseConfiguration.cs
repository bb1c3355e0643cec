/*
 * Reads the hosts from the integration database, keeps only those with the GroupMembership scan
 * type, and caches them for later reads. The Hosts getter calls Load the first time, while the
 * cached list is still unset. Load opens a group-membership SQL writer with the inherited
 * connection settings, reads every host, filters them, and replaces the cache. The writer is
 * disposed when Load finishes.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ReportAudit;
using Ellavan.AuditCoreHelpers;
using Ellavan.AuditCoreHelpers.DataAccess;
using Ellavan.AuditCoreHelpers.Logger;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.Common.Services;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Auditing.Services.Common;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.AicIntegration
{
    internal class AicDatabaseConfiguration : AicConfiguration
    {
        /// <summary>
        /// Null until Load has run; after that it holds only the filtered hosts.
        /// </summary>
        private List<AicHostData> hosts;

        public AicDatabaseConfiguration(AicConnectionSettings connectionSettings)
            : base(connectionSettings)
        {
        }

        /// <summary>
        /// Gets the hosts.
        /// </summary>
        /// <value>
        /// The hosts.
        /// </value>
        public IReadOnlyCollection<AicHostData> Hosts
        {
            get
            {
                // Load runs only on the first read, so later reads return the cached list even if
                // the database changes, unless Load is called again explicitly.
                if (this.hosts == null)
                    this.Load();
                // Wrapped read-only so callers cannot add or remove hosts in the cached list.
                return this.hosts.AsReadOnly();
            }
        }


        /// <summary>
        /// Loads this instance.
        /// </summary>
        public void Load()
        {
            using (var sqlWriter = new AicGroupMembershipSqlDataWriter(this.ConnectionSettings))
            {
                // The writer is passed to the uploader's Open before any host is read from it.
                AicSnapshotDatabaseUploader.Open(sqlWriter, this.ConnectionSettings);
                var allHostsFromDb = sqlWriter.GetHosts();
                // Hosts whose scan type does not match GroupMembership are dropped.
                var allGpoMembershipScans = allHostsFromDb.Where(a => a.ScanType.EqualsCaseInsensitive("GroupMembership"));
                // A new list replaces any earlier one, so calling Load twice does not duplicate
                // entries; if opening or reading throws first, the previous list stays.
                this.hosts = new List<AicHostData>();
                this.hosts.AddRange(allGpoMembershipScans);
            }
        }
    }
}
