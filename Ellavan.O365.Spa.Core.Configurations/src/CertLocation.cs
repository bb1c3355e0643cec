/*
 * Pairs a certificate store name with a serial string; both are plain settable properties with no
 * validation or defaults, so they start as null.
 */
namespace Ellavan.O365.Spa.Core.Configurations.Interfaces
{
  public class CertLocation
  {
    private string storeName;
    private string serial;

    public string StoreName
    {
      get
      {
        return storeName;
      }

      set
      {
        storeName = value;
      }
    }

    public string Serial
    {
      get
      {
        return serial;
      }

      set
      {
        serial = value;
      }
    }
  }
}
