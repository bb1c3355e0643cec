/*
 * Declares one Visit overload per audit record class. Each record's AcceptVisitor override calls
 * the overload that matches its own type and passes the caller's context through unchanged.
 */
namespace Ellavan.O365.SharePoint.Interfaces.Audit
{
  using Ellavan.O365.SharePoint.Interfaces.ManagementApi;

  public interface IContextAuditRecordVisitor<in TContext>
  {
    void Visit(TContext context, AuditRecord source);

    void Visit(TContext context, SharePointBaseAuditRecord source);

    void Visit(TContext context, SharePointAuditRecord source);

    void Visit(TContext context, SharePointSharingAuditRecord source);

    void Visit(TContext context, SharePointFileOperationsAuditRecord source);
  }
}
