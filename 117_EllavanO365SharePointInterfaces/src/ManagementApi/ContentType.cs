namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  /// <summary>
  /// Only one content type is defined.
  /// </summary>
  public enum ContentType
  {
    SharePoint,
  }
}
