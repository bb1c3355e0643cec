/*
 * Lists the content notifications matching a filter, and expands one notification into audit
 * records, with a handler for entries that fail to parse.
 */
namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  using System;
  using System.Collections.Generic;

  public interface IManagementDataService
  {
    string Tenant { get; }

    IEnumerable<AuditRecord> GetRecords(
      ContentNotification content, EventHandler<AuditRecordParseErrorEventArgs> parseErrorHandler);

    IEnumerable<ContentNotification> GetAvailableContent(ContentFilter filter);
  }
}
