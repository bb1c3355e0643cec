/*
 * Webhook settings serialized with lowercase names. The constructor gives Expiration a non-null
 * value, but deserialization does not run it.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  [DataContract(Name = "webhook")]
  public class WebHook
  {
    public WebHook()
    {
      Expiration = "";
    }

    [DataMember(Name = "address")]
    public string Address { get; set; }

    [DataMember(Name = "authId")]
    public string AuthId { get; set; }

    [DataMember(Name = "expiration")]
    public string Expiration { get; set; }
  }
}
