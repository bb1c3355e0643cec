/*
 * The state of one content type subscription, with its status text and the webhook settings and
 * status reported for it.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  [DataContract]
  public class Subscription
  {
    [DataMember(Name = "contentType")]
    public string ContentType { get; set; }

    [DataMember(Name = "status")]
    public string Status { get; set; }

    [DataMember(Name = "webhook")]
    public WebHookStatus Webhook { get; set; }
  }
}
