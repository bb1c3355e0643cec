/*
 * XML root Parameters with each NavigationLinkParameter as a Parameter element directly beneath
 * it, e.g. <Parameters><Parameter Name="n" Type="t" Default="d"/></Parameters>; the list starts
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace EllaVan.SQLReportViewer
{
  [Serializable(), XmlRoot("Parameters", Namespace = "", IsNullable = false)]
  public class NavigationLinkParametersConfiguration
  {
    

    public NavigationLinkParametersConfiguration()
    {
    }

    #region NavigationLinkParameters
    private List<NavigationLinkParameter> _NavigationLinkParameters = new List<NavigationLinkParameter>();

    [XmlElement("Parameter")]
    public List<NavigationLinkParameter> NavigationLinkParameters
    {
      get { return _NavigationLinkParameters; }
      set { _NavigationLinkParameters = value; }
    }
    #endregion



  }
}
