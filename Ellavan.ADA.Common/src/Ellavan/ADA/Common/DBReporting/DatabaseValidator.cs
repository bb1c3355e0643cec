/*
 * Checks that a reporting database matches an expected collector version. Both settings-based
 * overloads decode the password and pass everything to the parameter overload. That overload runs
 * the check through DatabaseService while a SQL impersonator is active.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.DatabaseInterop;
using Ellavan.Common.Services.Impersonation;
using Ellavan.Common.Services.Security;
using Ellavan.DatabaseInterop;

namespace Ellavan.ADA.Common.DBReporting
{
  public class DatabaseValidator
  {
    public static void ValidateDatabaseVersion(ReportingSettings ReportingSettings)
    {
      DatabaseValidator.ValidateDatabaseVersion(ReportingSettings.SqlServerInstance, ReportingSettings.Database, ReportingSettings.WindowsAuthentication, ReportingSettings.UserName, SecureStringServices.SecureStringToString(ReportingSettings.Password), ReportingSettings.DatabaseVersion);
    }

    public static void ValidateDatabaseVersion(CommonContainerConfiguration configuration)
    {
      // Here the expected version comes from CommonSettings.Meta, while the connection details
      // come from ReportingSettings.
      DatabaseValidator.ValidateDatabaseVersion(configuration.ReportingSettings.SqlServerInstance, configuration.ReportingSettings.Database, configuration.ReportingSettings.WindowsAuthentication, configuration.ReportingSettings.UserName, SecureStringServices.SecureStringToString(configuration.ReportingSettings.Password), configuration.CommonSettings.Meta.DatabaseVersion);
    }

    public static void ValidateDatabaseVersion(
      string sqlServer,
      string database,
      bool integratedSecurityEnabled,
      string user,
      string password,
      int dbCollectorVersion)
    {
      IImpersonator impersonator = ImpersonationFactory.CreateSqlImpersonator(user, password, integratedSecurityEnabled);
      // Impersonation starts before the service is created, so both creating the service and the
      // version check run under it.
      impersonator.Impersonate();
      try
      {
        new DatabaseService(sqlServer, integratedSecurityEnabled, user, password).ValidateDatabaseVersion(database, dbCollectorVersion);
      }
      finally
      {
        // Undo runs in finally, so the identity is restored even when the check throws, and the
        // exception still reaches the caller.
        impersonator.Undo();
      }
    }
  }
}
