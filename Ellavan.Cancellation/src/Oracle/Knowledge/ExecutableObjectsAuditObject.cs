/*
 * Ties the executable-objects audit category to fifteen fixed integer action codes and to an
 * ExecutableObjects records builder, built from the inherited instance, container name value and
 * cluster flag, while AcceptVisitor lets a visitor handle this concrete type.
 */
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Visitors;
using System.Collections.Generic;

namespace Ellavan.Cancellation.Oracle.Knowledge
{
    internal class ExecutableObjectsAuditObject : OracleAuditObject
    {
        internal ExecutableObjectsAuditObject(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        /// <summary>
        /// The codes come out in ascending order as written, and every new enumeration restarts
        /// from the first code, so callers can enumerate the result more than once.
        /// </summary>
        internal override IEnumerable<int> GetActions()
        {
            yield return 24;
            yield return 25;
            yield return 68;
            yield return 91;
            yield return 92;
            yield return 93;
            yield return 94;
            yield return 95;
            yield return 96;
            yield return 97;
            yield return 98;
            yield return 99;
            yield return 160;
            yield return 161;
            yield return 162;
        }

        internal override ActivityRecordsBuilder GetRecordsBuilder()
            => new ExecutableObjects(Instance, ContainerNameValue, this.isCluster);

        internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor) => visitor.Visit(this);
    }
}
