/*
 * Enumerates a report's XML nodes through a ReportDocument and can write changes back to it.
 */
using System;

namespace EllaVan.SQLReportViewer
{
  public class DrillthroughReportsController
  {
    ReportDocument customProperties;

    public void Enumerate(Report report, Action<System.Xml.XmlNode> EnumFunc)
    {
      CustomProperties = new ReportDocument(report);
      CustomProperties.ForEachNode(EnumFunc);
    }

    /// <summary>
    /// Saves the document loaded by the last Enumerate call, so Enumerate must run first.
    /// </summary>
    public void Save()
    {
      CustomProperties.Save();
    }

    private ReportDocument CustomProperties
    {
      get { return customProperties; }
      set { customProperties = value; }
    }
  }
}
