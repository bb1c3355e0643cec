/*
 * Audit record for SharePoint sharing actions, naming the target user or group and its type, with
 * event data, site URL and changed properties. It is dispatched to visitors through its own
 * overload.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  using Ellavan.O365.SharePoint.Interfaces.Audit;

  [DataContract]
  public class SharePointSharingAuditRecord : SharePointBaseAuditRecord
  {
    [DataMember]
    public string TargetUserOrGroupName { get; set; }

    [DataMember]
    public string TargetUserOrGroupType { get; set; }

    [DataMember]
    public Collection<ModifiedProperty> ModifiedProperties { get; private set; } =
      new Collection<ModifiedProperty>();

    [DataMember]
    public string EventData { get; set; }

    [DataMember(IsRequired = false)]
    public string SiteUrl { get; set; }

    /// <summary>
    /// DataContract deserialization skips the property initializer. The private setter lets this
    /// callback supply the collection first, so ModifiedProperties is filled rather than left null.
    /// </summary>
    [OnDeserializing]
    private void OnDeserializing(StreamingContext ctx)
    {
      if (ModifiedProperties == null)
      {
        ModifiedProperties = new Collection<ModifiedProperty>();
      }
    }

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
