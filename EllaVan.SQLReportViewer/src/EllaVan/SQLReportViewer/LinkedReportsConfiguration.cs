/*
 * XML root LinkedReportList holding LinkedReport elements directly beneath it with no wrapper
 * element, e.g. <LinkedReportList><LinkedReport Path="a"/></LinkedReportList>; the list starts
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace EllaVan.SQLReportViewer
{
  [Serializable, XmlRoot("LinkedReportList", Namespace = "", IsNullable = false)]
  public class LinkedReportsConfiguration
  {
    public LinkedReportsConfiguration()
    {
    }

    private List<LinkedReport> _LinkedReport = new List<LinkedReport>();

    [XmlElement("LinkedReport")]
    public List<LinkedReport> LinkedReports
    {
      get { return _LinkedReport; }
      set {_LinkedReport = value;}      
    }
  }
}
