/*
 * Lists the audit record types a record can report. AuditRecord.GetRecordType matches the record's
 * RecordType string against these member names. For example, "SharePointFileOperation" yields 6,
 * and a name matching no member yields Invalid.
 */
namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  using System.Runtime.Serialization;

  [DataContract]
  public enum AuditLogRecordType
  {
    /// <summary>
    /// Zero is both the enum default and the fallback value of GetRecordType.
    /// </summary>
    [EnumMember]
    Invalid = 0,

    [EnumMember]
    ExchangeAdmin = 1,

    [EnumMember]
    ExchangeItem = 2,

    [EnumMember]
    ExchangeItemGroup = 3,

    [EnumMember]
    SharePoint = 4,

    /// <summary>
    /// The numbering has gaps (5, 7 and 13 are skipped), so casting an arbitrary integer can
    /// produce a value outside this list.
    /// </summary>
    [EnumMember]
    SharePointFileOperation = 6,

    [EnumMember]
    AzureActiveDirectory = 8,

    [EnumMember]
    AzureActiveDirectoryAccountLogon = 9,

    [EnumMember]
    DataCenterSecurityCmdlet = 10,

    [EnumMember]
    ComplianceDLPSharePoint = 11,

    [EnumMember]
    Sway = 12,

    [EnumMember]
    SharePointSharingOperation = 14,

    [EnumMember]
    AzureActiveDirectoryStsLogon = 15
  }
}
