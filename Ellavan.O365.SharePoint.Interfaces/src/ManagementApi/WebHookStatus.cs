/*
 * Extends the webhook settings with the status text reported for it.
 */
namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  using System.Runtime.Serialization;

  [DataContract]
  public class WebHookStatus : WebHook
  {
    [DataMember(Name = "status")]
    public string Status { get; set; }
  }
}
