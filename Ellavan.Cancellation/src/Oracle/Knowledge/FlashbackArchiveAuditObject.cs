/*
 * Maps the flashback archive audit category to three fixed action codes and to a FlashbackArchive
 * records builder, and visitors reach it through AcceptVisitor.
 */
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Visitors;
using System.Collections.Generic;

namespace Ellavan.Cancellation.Oracle.Knowledge
{
    internal class FlashbackArchiveAuditObject : OracleAuditObject
    {
        internal FlashbackArchiveAuditObject(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal override IEnumerable<int> GetActions()
        {
            yield return 218;
            yield return 219;
            yield return 220;
        }

        /// <summary>
        /// Each call returns a new builder, so callers never share one, and it passes on the base's
        /// Instance, ContainerNameValue and isCluster.
        /// </summary>
        internal override ActivityRecordsBuilder GetRecordsBuilder()
            => new FlashbackArchive(Instance, ContainerNameValue, this.isCluster);

        internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor) => visitor.Visit(this);
    }
}
