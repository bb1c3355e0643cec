/*
 * Describes privilege auditing. It keeps a version string passed in by the factory, returns six
 * action numbers to collect, builds a Privileges records builder and hands itself to a visitor.
 */
using System.Collections.Generic;
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Visitors;

namespace Ellavan.Cancellation.Oracle.Knowledge;

internal class PrivilegesAuditObject : OracleAuditObject
{
    private readonly string Version;

    public PrivilegesAuditObject(string instance, string Version, string containerName, bool isCluster) : base(instance,
        containerName, isCluster)
    {
        this.Version = Version;
    }

    internal override IEnumerable<int> GetActions()
    {
        yield return 17;
        yield return 18;
        yield return 114;
        yield return 115;
        yield return 108;
        yield return 109;
    }

    internal override ActivityRecordsBuilder GetRecordsBuilder()
    {
        // Privileges takes the version second and the container name last, which is not the order
        // this constructor uses.
        return new Privileges(Instance, Version, isCluster, ContainerNameValue);
    }

    internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor)
    {
        visitor.Visit(this);
    }
}
