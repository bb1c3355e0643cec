/*
 * SharePoint audit record with custom event data, site URL and a list of changed properties. It
 * overrides AcceptVisitor so visitors receive it through their SharePointAuditRecord overload.
 */
namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  using System;
  using System.Collections.ObjectModel;
  using System.Runtime.Serialization;

  using Ellavan.O365.SharePoint.Interfaces.Audit;

  [DataContract]
  public class SharePointAuditRecord : SharePointBaseAuditRecord
  {
    private Collection<ModifiedProperty> modifiedProperties =
      new Collection<ModifiedProperty>();

    [DataMember]
    public string CustomEvent { get; set; }

    [DataMember]
    public string EventData { get; set; }

    [DataMember(IsRequired = false)]
    public string SiteUrl { get; set; }

    [DataMember]
    public Collection<ModifiedProperty> ModifiedProperties => modifiedProperties;

    /// <summary>
    /// DataContract deserialization skips constructors and field initializers, so the field starts
    /// as null. This creates the collection before members are read, letting the get-only
    /// ModifiedProperties be filled and never return null.
    /// </summary>
    [OnDeserializing]
    private void OnDeserializing(StreamingContext ctx)
    {
      if (modifiedProperties == null)
      {
        modifiedProperties = new Collection<ModifiedProperty>();
      }
    }

    /// <summary>
    /// Within this override, overload resolution picks the SharePointAuditRecord Visit overload.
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
