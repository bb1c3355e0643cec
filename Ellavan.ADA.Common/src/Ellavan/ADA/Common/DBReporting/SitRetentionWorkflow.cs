/*
 * Runs retention over every reporting database the searcher finds, calling RetainSessions for each
 * entry of productCodes against each database.
 */
using trc = System.Diagnostics.Trace;
using dm = Ellavan.ADA.Common;
namespace Ellavan.ADA.Common.DBReporting
{
  public class SitRetentionWorkflow
  {

    private static int[] productCodes;

    public void Run()
    {
      trc.TraceInformation(ResourceStrings.GetString(-1403027746));
      foreach (ReportingSettings reportingSettings in SitRetentionFactory.GetDatabaseSearcher().GetReportingSettings())
      {
        // The using block disposes each manager before the manager for the next database is
        // created.
        using (ISitRetentionManager retentionManager = SitRetentionFactory.GetRetentionManager(reportingSettings))
        {
          foreach (int productCode in productCodes)
          {
            retentionManager.RetainSessions(productCode);
          }
        }
      }
      trc.TraceInformation(ResourceStrings.GetString(-1403027714));
    }
  }
}
