/*
 * Carries the raw text that failed to parse and the exception raised, for the parse error handler
 * given to GetRecords.
 */
namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  using System;

  public sealed class AuditRecordParseErrorEventArgs : EventArgs
  {
    public AuditRecordParseErrorEventArgs(string data, Exception ex)
    {
      this.Data = data;
      this.Exception = ex;
    }

    public string Data { get; }

    public Exception Exception { get; }
  }
}
