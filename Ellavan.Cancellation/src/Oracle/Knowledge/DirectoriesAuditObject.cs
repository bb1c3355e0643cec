/*
 * Describes one audit category: it yields two fixed integer action codes, creates a Directories
 * records builder from the inherited instance, container and cluster values, and dispatches itself
 * to a knowledge visitor.
 */
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Visitors;
using System.Collections.Generic;

namespace Ellavan.Cancellation.Oracle.Knowledge
{
    internal class DirectoriesAuditObject : OracleAuditObject
    {
        internal DirectoriesAuditObject(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        /// <summary>
        /// This is a lazy iterator, so the codes are produced in the order written each time the
        /// result is enumerated.
        /// </summary>
        internal override IEnumerable<int> GetActions()
        {
            yield return 157;
            yield return 158;
        }

        internal override ActivityRecordsBuilder GetRecordsBuilder()
            => new Directories(Instance, ContainerNameValue, this.isCluster);

        internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor) => visitor.Visit(this);
    }
}
