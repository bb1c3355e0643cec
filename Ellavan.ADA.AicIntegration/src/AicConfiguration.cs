/*
 * Holds the connection settings that derived configurations use to reach the integration database.
 * The settings object is supplied once through the constructor and exposed read-only, so every
 * caller of ConnectionSettings gets the same instance and sees changes made to its members.
 */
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
    internal class AicConfiguration
    {
        /// <summary>
        /// SqlServerInstance
        /// Database
        /// WindowsAuthentication
        /// </summary>
        private readonly AicConnectionSettings connectionSettings;

        /// <summary>
        /// The argument is stored as given with no validation, so a null value only shows up when a
        /// derived class later reads ConnectionSettings.
        /// </summary>
        public AicConfiguration(AicConnectionSettings connectionSettings)
        {
            this.connectionSettings = connectionSettings;
        }

        public AicConnectionSettings ConnectionSettings
        {
            get
            {
                return this.connectionSettings;
            }
        }
    }
}
