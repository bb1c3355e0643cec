/*
 * Describes the triggers audit category in the same shape as its siblings: seven fixed action
 * numbers, a Triggers records builder built from the base-class instance, container name and
 * cluster flag, and a visitor hook.
 */
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Visitors;
using System.Collections.Generic;

namespace Ellavan.Cancellation.Oracle.Knowledge
{
    class TriggersAuditObject : OracleAuditObject
    {
        internal TriggersAuditObject(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal override IEnumerable<int> GetActions()
        {
            yield return 59;
            yield return 60;
            yield return 61;
            yield return 121;
            yield return 120;
            yield return 118;
            yield return 119;
        }

        /// <summary>
        /// Each call constructs a new builder, so no builder instance is shared between calls.
        /// </summary>
        internal override ActivityRecordsBuilder GetRecordsBuilder()
        {
            return new Triggers(Instance, ContainerNameValue, isCluster);
        }

        internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
