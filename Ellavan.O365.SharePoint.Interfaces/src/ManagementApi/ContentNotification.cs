/*
 * Describes one block of available content as listed by the management API, with lowercase JSON
 * member names. The two Get methods parse the ISO time strings and subtract the millisecond
 * component from the result. For example, a time at 12.750 seconds comes back at 12 seconds, with
 * its Kind kept from parsing.
 */
namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  using System;
  using System.Runtime.Serialization;

  [DataContract]
  public class ContentNotification
  {
    [DataMember(Name = "tenantId", IsRequired = false)]
    public string TenantId { get; set; }

    [DataMember(Name = "clientId", IsRequired = false)]
    public string ClientId { get; set; }

    [DataMember(Name = "contentType")]
    public string ContentType { get; set; }

    [DataMember(Name = "contentId")]
    public string ContentId { get; set; }

    [DataMember(Name = "contentUri")]
    public string ContentUri { get; set; }

    [DataMember(Name = "contentCreated")]
    public string ContentCreated { get; set; }

    /// <summary>
    /// The value is parsed on each call, and a null or malformed ContentCreated throws.
    /// </summary>
    public DateTime GetContentCreated()
    {
      return DateTimeUtils.RoundUpToSeconds(DateTimeUtils.ParseFromIsoFormat(ContentCreated));
    }

    [DataMember(Name = "contentExpiration")]
    public string ContentExpiration { get; set; }

    public DateTime GetContentExpiration()
    {
      return DateTimeUtils.RoundUpToSeconds(DateTimeUtils.ParseFromIsoFormat(ContentExpiration));
    }
  }
}
