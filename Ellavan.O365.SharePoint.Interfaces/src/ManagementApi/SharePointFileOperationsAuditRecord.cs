/*
 * Audit record for SharePoint file operations, carrying the source and destination paths, names,
 * extensions and labels, plus sharing details. Each destination member is optional.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  using Ellavan.O365.SharePoint.Interfaces.Audit;

  [DataContract]
  public class SharePointFileOperationsAuditRecord : SharePointBaseAuditRecord
  {
    /// <summary>
    /// Unlike in the other SharePoint records, SiteUrl is required here, so input without it fails
    /// deserialization, as does input missing SourceFileName.
    /// </summary>
    [DataMember(IsRequired = true)]
    public string SiteUrl { get; set; }

    [DataMember]
    public string SourceRelativeUrl { get; set; }

    [DataMember(IsRequired = true)]
    public string SourceFileName { get; set; }

    [DataMember]
    public string SourceFileExtension { get; set; }

    [DataMember]
    public string DestinationRelativeUrl { get; set; }

    [DataMember]
    public string DestinationFileName { get; set; }

    [DataMember]
    public string SourceLabel { get; set; }

    [DataMember]
    public string DestinationLabel { get; set; }

    [DataMember]
    public string DestinationFileExtension { get; set; }

    [DataMember]
    public string UserSharedWith { get; set; }

    [DataMember]
    public string SharingType { get; set; }

    /// <summary>
    /// Within this override, overload resolution picks the SharePointFileOperationsAuditRecord
    /// Visit overload. A null visitor throws.
    /// </summary>
    public override void AcceptVisitor<TContext>(
      TContext context, IContextAuditRecordVisitor<TContext> visitor)
    {
      if (visitor == null)
      {
        throw new ArgumentNullException("visitor");
      }

      visitor.Visit(context, this);
    }
  }
}
