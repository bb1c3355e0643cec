/*
 * Describes pluggable database auditing. Unlike most audit objects, it keeps the database version
 * and passes it to the PluggableDatabase builder along with the inherited instance, container and
 * cluster values.
 */
using System.Collections.Generic;
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Visitors;

namespace Ellavan.Cancellation.Oracle.Knowledge;

internal class PluggableDatabaseAuditObject : OracleAuditObject
{
    private readonly string DbVersion;

    public PluggableDatabaseAuditObject(string instance, string containerName, bool isCluster, string DbVersion) :
        base(instance, containerName, isCluster)
    {
        this.DbVersion = DbVersion;
    }

    /// <summary>
    /// Yields 226, 227 and 228 lazily, in that order.
    /// </summary>
    internal override IEnumerable<int> GetActions()
    {
        yield return 226;
        yield return 227;
        yield return 228;
    }

    internal override ActivityRecordsBuilder GetRecordsBuilder()
    {
        return new PluggableDatabase(Instance, ContainerNameValue, isCluster, DbVersion);
    }

    internal override void AcceptVisitor(IOracleKnowledgeVisitor visitor)
    {
        visitor.Visit(this);
    }
}
