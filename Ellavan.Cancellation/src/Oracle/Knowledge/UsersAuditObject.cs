/*
 * Describes the users audit category: three fixed action numbers, a Users builder over the
 * base-class instance, container and cluster values, and a visitor hook.
 */
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Visitors;
using System.Collections.Generic;

namespace Ellavan.Cancellation.Oracle.Knowledge
{
    class UsersAuditObject : OracleAuditObject
    {
        internal UsersAuditObject(string instance, string containerName, bool isCluster)
            : base(instance, containerName, isCluster)
        {
        }

        internal override IEnumerable<int> GetActions()
        {
            yield return 43;
            yield return 51;
            yield return 53;
        }

        internal override ActivityRecordsBuilder GetRecordsBuilder()
        {
            return new Users(Instance, ContainerNameValue, isCluster);
        }

        /// <summary>
        /// Passing this as UsersAuditObject makes the compiler pick the most specific Visit
        /// overload for this type, giving double dispatch.
        /// </summary>
        internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
