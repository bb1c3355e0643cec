/*
 * Describes the logoffs audit category: two action codes, a Logoffs records builder made from the
 * inherited instance, container and cluster values, and dispatch to a visitor.
 */
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Visitors;
using System.Collections.Generic;

namespace Ellavan.Cancellation.Oracle.Knowledge
{
    internal class LogoffsAuditObject : OracleAuditObject
    {
        internal LogoffsAuditObject(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        /// <summary>
        /// The codes are yielded in the order written, 102 before 101, so a consumer that keeps
        /// their order sees them in that sequence.
        /// </summary>
        internal override IEnumerable<int> GetActions()
        {
            yield return 102;
            yield return 101;
        }

        internal override ActivityRecordsBuilder GetRecordsBuilder()
            => new Logoffs(Instance, ContainerNameValue, this.isCluster);

        internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor) => visitor.Visit(this);
    }
}
