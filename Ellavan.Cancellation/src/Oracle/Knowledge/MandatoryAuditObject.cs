/*
 * Describes the mandatory audit category: one action code, 0, a SysdbaAudit records builder and
 * visitor dispatch. It is the one audit object here that overrides GetAuditType, returning
 * Mandatory.
 */
using System.Collections.Generic;
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Enums;
using Ellavan.Cancellation.Oracle.Visitors;

namespace Ellavan.Cancellation.Oracle.Knowledge
{
    internal class MandatoryAuditObject : OracleAuditObject
    {
        internal MandatoryAuditObject(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal override IEnumerable<int> GetActions()
        {
            yield return 0;
        }

        /// <summary>
        /// The builder type is SysdbaAudit rather than one named after this class, and a new one is
        /// created on each call from the base's values.
        /// </summary>
        internal override ActivityRecordsBuilder GetRecordsBuilder()
            => new SysdbaAudit(Instance, ContainerNameValue, this.isCluster);

        internal override AuditTypes GetAuditType()
            => AuditTypes.Mandatory;

        internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor) => visitor.Visit(this);
    }
}
