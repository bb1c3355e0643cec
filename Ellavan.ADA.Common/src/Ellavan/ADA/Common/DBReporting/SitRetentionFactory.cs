/*
 * Creates the retention searcher. For one database setting, it also creates a retention manager
 * that holds the connection string and a SQL impersonator built from that setting's user, password
 * and Windows-authentication flag.
 */
using Ellavan.Common.Services.Impersonation;
namespace Ellavan.ADA.Common.DBReporting
{
  public static class SitRetentionFactory
  {

    public static ISitRetentionDatabaseSearcher GetDatabaseSearcher()
    {
      return new SitRetentionDatabaseSearcher();
    }

    public static ISitRetentionManager GetRetentionManager(ReportingSettings dbSetting)
    {
      return new SitRetentionManager(DatabaseManager.CreateConnectionString(dbSetting), ImpersonationFactory.CreateSqlImpersonator(dbSetting.UserName, dbSetting.Password, dbSetting.WindowsAuthentication));
    }
  }
}
