/*
 * Base contract for one management API audit entry, read by DataContract serialization. Common
 * fields are kept as raw strings, and the Get methods turn them into enums or DateTime on demand.
 * AcceptVisitor and its overrides in each subclass route a record to the
 * IContextAuditRecordVisitor overload for its runtime type.
 */
namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.Serialization;

  using Ellavan.O365.SharePoint.Interfaces.Audit;
  using Ellavan.Spa.Common;

  /// <summary>
  /// KnownType lets a member declared as AuditRecord deserialize into any of these four subclasses.
  /// </summary>
  [DataContract]
  [KnownType(typeof(SharePointBaseAuditRecord))]
  [KnownType(typeof(SharePointAuditRecord))]
  [KnownType(typeof(SharePointSharingAuditRecord))]
  [KnownType(typeof(SharePointFileOperationsAuditRecord))]
  public class AuditRecord
  {
    /// <summary>
    /// IsRequired members make DataContract deserialization throw when they are absent from the
    /// input.
    /// </summary>
    [DataMember(IsRequired = true)]
    public Guid Id { get; set; }

    [DataMember(IsRequired = true)]
    public string RecordType { get; set; }

    public AuditLogRecordType GetRecordType()
    {
      // The lookup is by exact enum name through the ordinal, case-sensitive default comparer, so
      // "sharepoint" does not match SharePoint. Invalid is passed as the fallback.
      return recordTypeMap.TryGetValue(this.RecordType, AuditLogRecordType.Invalid);
    }

    [DataMember(IsRequired = true)]
    public string CreationTime { get; set; }

    public DateTime GetCreationTime()
    {
      // The string is parsed again on every call. With RoundtripKind, a trailing Z gives Utc kind
      // and no zone gives Unspecified. A malformed string throws FormatException.
      return DateTimeUtils.ParseFromIsoFormat(this.CreationTime);
    }

    [DataMember(IsRequired = true)]
    public string Operation { get; set; }

    public ManagementApi.Operation GetOperation()
    {
      return operationMap.TryGetValue(this.Operation, ManagementApi.Operation.Unknown);
    }

    [DataMember(IsRequired = true)]
    public Guid OrganizationId { get; set; }

    [DataMember(IsRequired = true)]
    public string UserType { get; set; }

    [DataMember(IsRequired = true)]
    public string UserKey { get; set; }

    [DataMember]
    public string Workload { get; set; }

    [DataMember]
    public string ListItemUniqueId { get; set; }

    public ManagementApi.Workload GetWorkload()
    {
      return workloadMap.TryGetValue(this.Workload, ManagementApi.Workload.Unknown);
    }

    [DataMember]
    public string ResultStatus { get; set; }

    [DataMember]
    public string ObjectId { get; set; }

    [DataMember(IsRequired = true)]
    public string UserId { get; set; }

    [DataMember]
    public string ClientIP { get; set; }

    [DataMember]
    public IEnumerable<Tuple<int, string>> Taxonomies { get; set; }
    
    /// <summary>
    /// Overload resolution here selects the AuditRecord overload. Each subclass overrides this
    /// method so that its own overload is chosen instead. Only the visitor is checked for null, not
    /// the context.
    /// </summary>
    public virtual void AcceptVisitor<TContext>(
      TContext context, IContextAuditRecordVisitor<TContext> visitor)
    {
      if (visitor == null)
      {
        throw new ArgumentNullException("visitor");
      }

      visitor.Visit(context, this);
    }

    /// <summary>
    /// All three maps are built once at type initialization and keyed by each value's ToString
    /// name, which is what the Get methods look up.
    /// </summary>
    private static readonly IDictionary<string, ManagementApi.Operation> operationMap =
      EnumExtensions.GetValues<ManagementApi.Operation>().ToDictionary(o => o.ToString(), o => o);

    private static readonly IDictionary<string, ManagementApi.Workload> workloadMap =
      EnumExtensions.GetValues<ManagementApi.Workload>().ToDictionary(w => w.ToString(), w => w);

    private static readonly IDictionary<string, AuditLogRecordType> recordTypeMap =
      EnumExtensions.GetValues<AuditLogRecordType>().ToDictionary(r => r.ToString(), r => r);
  }
}
