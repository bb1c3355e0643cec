/*
 * Reads and writes a report's linked-report list, stored as serialized XML in a custom property,
 * using a fresh ReportDocument for each call.
 */
namespace EllaVan.SQLReportViewer
{
  public static class LinkedReportsConfigurationAccessor
  {
    public static LinkedReportsConfiguration Load(Report report)
    {      
      ReportDocument cp = new ReportDocument(report);

      return Load(cp);
    }


    public static void Save(Report report, LinkedReportsConfiguration linkedReportsConfiguration)
    {
      string linkedReportsConfigurationString = LinkedReportsController.Save(linkedReportsConfiguration);

      ReportDocument cp = new ReportDocument(report);
            cp.SetXmlValue(ReportingConstants.LinkedReportsCustomPropertyName, linkedReportsConfigurationString);
      // The property change is persisted only by this Save call.
      cp.Save();

    }

    /// <summary>
    /// load PropNameLinkedReports custom property
    /// </summary>
    /// <param name="cp"></param>
    /// <returns></returns>
    private static LinkedReportsConfiguration Load(ReportDocument cp)
    {
            string reportsString = cp.GetXmlValue(ReportingConstants.LinkedReportsCustomPropertyName);

      // A missing or empty property yields null rather than an empty configuration, so callers
      // must handle null.
      if (string.IsNullOrEmpty(reportsString))
        return null;

      return LinkedReportsController.Load(reportsString);

    }
  }
}
