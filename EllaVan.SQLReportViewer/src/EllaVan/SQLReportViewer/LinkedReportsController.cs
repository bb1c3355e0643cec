/*
 * Converts a LinkedReportsConfiguration to and from its XML string via EllaVanLib.XmlUtility; the
 * accessor stores that string in the report's custom property.
 */
namespace EllaVan.SQLReportViewer
{
  public static class LinkedReportsController
  {
    public static LinkedReportsConfiguration Load(string linkedReportsConfiguration)
    {
      return EllaVanLib.XmlUtility.XmlStr2Obj<LinkedReportsConfiguration>(linkedReportsConfiguration);
    }     

    public static string Save(LinkedReportsConfiguration linkedReportsConfiguration)
    {
      return EllaVanLib.XmlUtility.Obj2XmlStr<LinkedReportsConfiguration>(linkedReportsConfiguration);
    }
     
  }
}
