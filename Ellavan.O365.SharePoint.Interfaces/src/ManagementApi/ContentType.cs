namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  /// <summary>
  /// Only one content type is defined.
  /// </summary>
  public enum ContentType
  {
    SharePoint,
    // The content types 120 (Ellavan.O365.Spa.Core) asks for: its collection asks for All, the
    // only content it reads being the audit content (ManagementApiUtils.GetContentType maps Audit).
    Audit,
    All = Audit,
  }
}
