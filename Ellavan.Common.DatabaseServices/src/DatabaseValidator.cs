/*
 * Validates a reporting database's version against the collector's expected version, running the
 * check under an impersonated identity. The configuration overload reads the server, database,
 * authentication mode, user, plain-text password and expected version from the settings, then
 * passes them to the parameter overload. That overload impersonates, asks a new DatabaseService to
 * validate, and then undoes the impersonation.
 */
namespace Ellavan.Common.DatabaseServices
{
    using Ellavan.Common.Services.Impersonation;
    using Ellavan.Common.Services.Security;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
    using Ellavan.DatabaseInterop;

    public class DatabaseValidator
    {
        /// <summary>
        /// Validates the version of the database.
        /// </summary>
        public static void ValidateDatabaseVersion(CommonContainerConfiguration configuration)
        {
            ValidateDatabaseVersion(
                configuration.ReportingSettings.SqlServerInstance,
                configuration.ReportingSettings.Database,
                configuration.ReportingSettings.WindowsAuthentication,
                configuration.ReportingSettings.UserName,
                SecureStringServices.SecureStringToString(configuration.ReportingSettings.Password),
                configuration.CommonSettings.Meta.DatabaseVersion);
        }

        /// <summary>
        /// Validates the version of the database.
        /// </summary>
        public static void ValidateDatabaseVersion(string sqlServer, string database, bool integratedSecurityEnabled, string user, string password, int dbCollectorVersion)
        {
            var impersonator = ImpersonationFactory.CreateImpersonator(user, password, integratedSecurityEnabled);
            impersonator.Impersonate();
            try
            {
                var reportingDatabaseService = new DatabaseService(sqlServer, integratedSecurityEnabled, user, password);
                reportingDatabaseService.ValidateDatabaseVersion(database, dbCollectorVersion);
            }
            finally
            {
                // Undo sits in finally so the impersonation ends even when validation throws; the
                // exception still reaches the caller.
                impersonator.Undo();
            }
        }
    }
}
