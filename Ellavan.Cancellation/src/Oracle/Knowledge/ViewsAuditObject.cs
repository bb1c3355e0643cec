/*
 * Describes the views audit category with two fixed action numbers, a Views records builder over
 * the instance, container name and cluster flag kept by the base class, and a visitor hook.
 */
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Visitors;
using System.Collections.Generic;

namespace Ellavan.Cancellation.Oracle.Knowledge
{
    class ViewsAuditObject : OracleAuditObject
    {
        /// <summary>
        /// Arguments pass straight to the base constructor, and this class holds no state of its
        /// own.
        /// </summary>
        internal ViewsAuditObject(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal override IEnumerable<int> GetActions()
        {
            yield return 21;
            yield return 22;
        }

        internal override ActivityRecordsBuilder GetRecordsBuilder()
        {
            return new Views(Instance, ContainerNameValue, isCluster);
        }

        internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
