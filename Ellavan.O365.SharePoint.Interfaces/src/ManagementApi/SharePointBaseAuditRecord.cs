/*
 * Adds the fields shared by every SharePoint record (site, item type, source, user agent and
 * machine) to AuditRecord. The three SharePoint record classes derive from it and override
 * AcceptVisitor again.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  using Ellavan.O365.SharePoint.Interfaces.Audit;

  [DataContract]
  public class SharePointBaseAuditRecord : AuditRecord
  {
    [DataMember]
    public Guid Site { get; set; }

    [DataMember]
    public string ItemType { get; set; }

    [DataMember]
    public string EventSource { get; set; }

    [DataMember]
    public string SourceName { get; set; }

    [DataMember]
    public string UserAgent { get; set; }

    [DataMember]
    public string MachineDomainInfo { get; set; }

    [DataMember]
    public string MachineId { get; set; }

    /// <summary>
    /// Within this override, overload resolution picks the SharePointBaseAuditRecord Visit
    /// overload. A null visitor throws.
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
