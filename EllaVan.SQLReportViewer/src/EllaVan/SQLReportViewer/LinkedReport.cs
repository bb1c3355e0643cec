/*
 * One linked report for XML serialization, its Path written as a Path attribute and empty by
 * default.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace EllaVan.SQLReportViewer
{
  [Serializable]
  public class LinkedReport
  {
    public LinkedReport()
    {
    }

    private string _Path = string.Empty;

    [XmlAttribute("Path")]
    public string Path
    {
      get { return _Path; }
      set { _Path = value; }
    }
  }
}
