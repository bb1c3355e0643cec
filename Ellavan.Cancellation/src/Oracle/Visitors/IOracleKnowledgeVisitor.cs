// Lost interfaces of Ellavan.Cancellation, written from the audit objects (Knowledge), which call
// visitor.Visit(this), and from their three implementations.
using System.Collections.Generic;
using Ellavan.Cancellation.Oracle.Knowledge;

namespace Ellavan.Cancellation.Oracle.Visitors
{
    internal interface IOracleKnowledgeVisitor
    {
        void Visit(DatapumpAuditObject auditObject);
        void Visit(DirectoriesAuditObject auditObject);
        void Visit(DirectPathApiAuditObject auditObject);
        void Visit(ExecutableObjectsAuditObject auditObject);
        void Visit(FlashbackArchiveAuditObject auditObject);
        void Visit(LogoffsAuditObject auditObject);
        void Visit(LogonsAuditObject auditObject);
        void Visit(MaterializedViewAuditObject auditObject);
        void Visit(PrivilegesAuditObject auditObject);
        void Visit(ProfilesAuditObject auditObject);
        void Visit(PluggableDatabaseAuditObject auditObject);
        void Visit(RMANAuditObject auditObject);
        void Visit(RolesAuditObject auditObject);
        void Visit(SensitiveAuditObject auditObject);
        void Visit(SystemAuditObject auditObject);
        void Visit(TablesAuditObject auditObject);
        void Visit(TriggersAuditObject auditObject);
        void Visit(UsersAuditObject auditObject);
        void Visit(ViewsAuditObject auditObject);
        void Visit(MandatoryAuditObject auditObject);
        void Visit(SysdbaAuditObject auditObject);
    }

    /// <summary>A visitor that checks the server's audit settings for each object it visits.</summary>
    internal interface IOracleAuditSettingsVisitor : IOracleKnowledgeVisitor
    {
        bool HasErrors();

        void ClearErrors();

        IEnumerable<AuditSettingsError> GetErrors();
    }
}
