/*
 * Describes materialized-view auditing. It supplies the two action numbers to collect, creates the
 * MaterializedView records builder from the inherited instance, container and cluster values, and
 * hands itself to a knowledge visitor.
 */
using System.Collections.Generic;
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Enums;
using Ellavan.Cancellation.Oracle.Visitors;

namespace Ellavan.Cancellation.Oracle.Knowledge;

internal class MaterializedViewAuditObject : OracleAuditObject
{
    public MaterializedViewAuditObject(string instance, string containerName, bool isCluster) :
        base(instance, containerName, isCluster)
    {
    }

    /// <summary>
    /// Yields 74 and then 76, lazily and always in that order.
    /// </summary>
    internal override IEnumerable<int> GetActions()
    {
        yield return 74;
        yield return 76;
    }

    internal override ActivityRecordsBuilder GetRecordsBuilder()
    {
        return new MaterializedView(Instance, ContainerNameValue, isCluster);
    }

    internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor)
    {
        visitor.Visit(this);
    }
}
