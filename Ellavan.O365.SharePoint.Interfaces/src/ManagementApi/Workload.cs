/*
 * AuditRecord.GetWorkload maps the Workload string to these names, falling back to Unknown.
 */
namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  public enum Workload
  {
    Unknown,
    SharePoint
  }
}
