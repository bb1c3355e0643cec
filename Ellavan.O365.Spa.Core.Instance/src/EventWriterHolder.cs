/*
 * Holds one event writer for the job and hands back that same instance on every call.
 */
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.O365.Spa.Core.Audit;

internal sealed class EventWriterHolder
{
  private readonly ISharePointEventWriter<AuditRecord, string> name;

  public EventWriterHolder(ISharePointEventWriter<AuditRecord, string> name)
  {
    this.name = name;
  }

  public ISharePointEventWriter<AuditRecord, string> GetEventWriter()
  {
    return name;
  }
}
