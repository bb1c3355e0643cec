/*
 * Holds the XML namespace string for the management API schemas as a constant visible only inside
 * this assembly.
 */
namespace Ellavan.O365.SharePoint.Interfaces
{
  using Ellavan.O365.SharePoint.Interfaces.ManagementApi;

  internal class SerializeProperties
  {
    public const string RootManagementApiNamespace =
      "http://ellavan.com/O365/SharePoint/ManagementApi/schemas";
  }
}
