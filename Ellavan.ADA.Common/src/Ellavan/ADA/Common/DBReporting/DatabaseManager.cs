/*
 * Builds SQL Server connection strings either from reporting settings or from their separate
 * parts. The settings overload only unpacks its fields into the second overload, which fills a
 * SqlConnectionStringBuilder.
 */
using Ellavan.ADA.Common.Resources;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Impersonation;
using Ellavan.Common.Services.Security;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.DatabaseInterop;
using System.Data.SqlClient;
using System.Security;

namespace Ellavan.ADA.Common.DBReporting
{
  public static class DatabaseManager
  {
    public const string scriptName = "adcr_db.sql";

    public static string CreateConnectionString(ReportingSettings reportingSettings)
    {
            string connectionString = DatabaseManager.CreateConnectionString(reportingSettings.SqlServerInstance, reportingSettings.Database, reportingSettings.WindowsAuthentication, reportingSettings.UserName, reportingSettings.Password);
      return connectionString;
    }

    public static string CreateConnectionString(string SqlServerInstance, string Database, bool WindowsAuthentication, string UserName, SecureString Password)
    {
      SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder();
      connectionStringBuilder.DataSource = SqlServerInstance;
      connectionStringBuilder.InitialCatalog = Database;
      // With Windows authentication the connection uses the process identity, so the user name and
      // password are left unset.
      connectionStringBuilder.IntegratedSecurity = WindowsAuthentication;
      connectionStringBuilder.ApplicationName = UntranslatableRes.SqlConnectionAppName;
      if (!WindowsAuthentication)
      {
        connectionStringBuilder.UserID = UserName;
        // The SecureString is turned into plain text because the builder stores the password as a
        // string, so it appears in the returned connection string.
        connectionStringBuilder.Password = SecureStringServices.SecureStringToString(Password);
      }
      return connectionStringBuilder.ConnectionString;
    }
  }
}
