/*
 * Defines the shape every audit object shares. Each holds an instance, a container name and a
 * cluster flag, all set once at construction; subclasses supply the action numbers, a records
 * builder and visitor dispatch.
 */
using System.Collections.Generic;
using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Enums;
using Ellavan.Cancellation.Oracle.Visitors;

namespace Ellavan.Cancellation.Oracle.Knowledge;

internal abstract class OracleAuditObject
{
    protected readonly string ContainerNameValue;
    protected readonly bool isCluster;

    protected readonly string Instance;

    protected OracleAuditObject(string instance, string containerName, bool isCluster)
    {
        Instance = instance;
        ContainerNameValue = containerName;
        this.isCluster = isCluster;
    }

    /// <summary>
    /// Defaults to Standard, and subclasses may override it.
    /// </summary>
    internal virtual AuditTypes GetAuditType()
    {
        return AuditTypes.Standard;
    }

    internal abstract IEnumerable<int> GetActions();

    internal abstract ActivityRecordsBuilder GetRecordsBuilder();

    internal abstract void AcceptVisitor(IOracleKnowledgeVisitor visitor);
}
