/*
 * Confirms that the reporting database matches the version the configuration expects, leaving the
 * comparison itself to the database service.
 */
using System.Collections.Generic;
using System.Security.Principal;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Security;
using Ellavan.Common.SitLib.Management.Utils;
using Ellavan.DatabaseInterop;

namespace Ellavan.Common.SitLib.Management.Database
{
    public class DatabaseValidator
    {
        private static Dictionary<string, bool> alreadyValidatedContainers = new Dictionary<string, bool>();

        /// <summary>
        /// Takes the server, database, authentication mode, user, plain-text password and expected
        /// version from the reporting and meta settings, then runs the overload below.
        /// </summary>
        public static void ValidateDatabaseVersion(CommonContainerConfiguration configuration)
        {
            ValidateDatabaseVersion(configuration.ReportingSettings.SqlServerInstance,
                configuration.ReportingSettings.Database, configuration.ReportingSettings.WindowsAuthentication,
                configuration.ReportingSettings.UserName,
                SecureStringServices.SecureStringToString(configuration.ReportingSettings.Password), configuration.CommonSettings.Meta.DatabaseVersion);
        }

        /// <summary>
        /// With integrated security, the service is built and the check runs while impersonating
        /// the given user. Impersonation ends when the using block exits, including when the check
        /// throws. The same user and password are passed to the service in both modes.
        /// </summary>
        public static void ValidateDatabaseVersion(string sqlServer, string database,
            bool integratedSecurityEnabled, string user, string password, int dbCollectorVersion)
        {
            var impersonationHelper = integratedSecurityEnabled ? new ImpersonationHelper(user, password) : null;
            // When impersonation is off, the resource is null; C# allows a null resource in a
            // using statement and simply skips disposal.
            using (var impersonation = impersonationHelper?.Impersonate())
            {
                var databaseService = new DatabaseService(sqlServer, integratedSecurityEnabled, user, password);

                databaseService.ValidateDatabaseVersion(database, dbCollectorVersion);
            }
        }
    }
}
