/*
 * One navigation link parameter, serialized as Name, Type and Default attributes; Value is kept
 * only at run time and is not written to XML.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace EllaVan.SQLReportViewer
{
  #region Parameters
  [Serializable]
  public class NavigationLinkParameter
  {
    public NavigationLinkParameter()
    {
    }
    string _Name = string.Empty;

    [XmlAttribute("Name")]
    public string Name
    {
      get { return _Name; }
      set { _Name = value; }
    }
    string _Type = string.Empty;

    [XmlAttribute("Type")]
    public string Type
    {
      get { return _Type; }
      set { _Type = value; }
    }
    string _Default = string.Empty;

    [XmlAttribute("Default")]
    public string Default
    {
      get { return _Default; }
      // Setting Default also resets Value, so deserializing leaves Value equal to Default, and
      // setting Value and then Default discards the earlier Value.
      set { _Default = value; _Value = value; }
    }

    string _Value = string.Empty;

    [XmlIgnore()]
    public string Value
    {
      get { return _Value; }
      set { _Value = value; }
    }
  }
  #endregion


}
