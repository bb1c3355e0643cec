/*
 * Reports how many enabled users the snapshot for the command's timestamp and scope item holds, as
 * a Count attribute on a root node. When the count can't be taken, the root is returned without
 * Count and a warning is traced. The warning tells a DateTime.MinValue timestamp, reported as no
 * collection found, apart from a snapshot that couldn't be read.
 */
using System;
using System.Diagnostics;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Common;
using Ellavan.Common.Messaging;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport;

sealed class UserCountCommandHandler : CommandHandler
{
    protected override DataResponse CreateResponseCore(Command command, System.Threading.CancellationToken cancellationToken)
    {
        Trace.TraceInformation($"Executing {command.Name} command");
        var commandParameters = new DirectoryObjectCommandReader().Read(command);

        return CreateResponseInternal(commandParameters as TimestampedCommand);
    }

    private DataResponse CreateResponseInternal(TimestampedCommand csCommand)
    {
        var root = NodeHelper.CreateRootNode();

        if (AzureSnapshotHelper.TryCountEnabledUsers(SnapshotLoader.GetAzureSnapshotInfo(csCommand.GetTimestamp(), csCommand.ScopeItem), out var accounts))
        {
            root.SetAttribute(KnownAttributes.Count, accounts);
            Trace.TraceInformation($"{accounts} enabled users under the scope item collected");
        }
        else
        {
            Trace.TraceWarning(csCommand.GetTimestamp() == DateTime.MinValue
                ? "No snapshot collection found."
                : $"No snapshot collected at {csCommand.GetTimestamp()} could be read.");
        }

        return new DataResponse(root, false);
    }
}
