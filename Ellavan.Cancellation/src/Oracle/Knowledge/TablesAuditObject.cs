/*
 * Describes the tables audit category: five fixed action numbers, a Tables records builder made
 * from the instance, container name and cluster flag kept by the base class, and a visitor hook.
 */
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Visitors;
using System.Collections.Generic;

namespace Ellavan.Cancellation.Oracle.Knowledge
{
    class TablesAuditObject : OracleAuditObject
    {
        internal TablesAuditObject(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        /// <summary>
        /// Lazily yields the numbers in the order written, starting over on each enumeration.
        /// </summary>
        internal override IEnumerable<int> GetActions()
        {
            yield return 200;
            yield return 15;
            yield return 1;
            yield return 12;
            yield return 85;
        }

        internal override ActivityRecordsBuilder GetRecordsBuilder()
        {
            return new Tables(Instance, ContainerNameValue, isCluster);
        }

        internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
