/*
 * Answers a command with user count attributes taken from one Azure snapshot. CreateResponseCore
 * reads the command as a timestamped command. CreateCountUsageSnapshotResponse then loads the
 * snapshot info for that timestamp and scope and puts four counts on a root node. If the counts
 * can't be obtained, a warning is traced and the node is returned without them.
 */
using System;
using System.Diagnostics;
using Ellavan.Common.Messaging;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport;

internal sealed class StartCommandHandler : CommandHandler
{
    protected override DataResponse CreateResponseCore(Command command, System.Threading.CancellationToken cancellationToken)
    {
        Trace.TraceInformation("CommandHandlerHandleDirectoryRoleCountUsage.CreateResponseCore");

        var reader = new DirectoryObjectCommandReader();
        // A command that isn't timestamped becomes null here, and the first member access on it in
        // the next method throws.
        var cmdSchedule = reader.Read(command) as TimestampedCommand;

        return CreateCountUsageSnapshotResponse(cmdSchedule);
    }

    private DataResponse CreateCountUsageSnapshotResponse(TimestampedCommand cmdSchedule)
    {
        var command = NodeHelper.CreateRootNode();
        var scopeGuid = cmdSchedule.ScopeItem;

        const string RoleAndGroupsSetAttributeName = "AllUsersCount";
        const string RoleAssignmentsAttributeName = "EnabledUsersCount";
        const string RolesAttributeName = "CloudOnlyUsersCount";
        const string RoleGroupsAttributeName = "GuestUsersCount";

        int roleAndGroupsCount, roleAssignmentCount, roleCount, roleGroupCount;

        // The out values are assigned in order: the first to AllUsersCount, the second to
        // EnabledUsersCount, the third to CloudOnlyUsersCount and the fourth to GuestUsersCount.
        if (AzureSnapshotHelper.TryCountUsageInfo(SnapshotLoader.GetAzureSnapshotInfo(cmdSchedule.GetTimestamp(), scopeGuid), out roleAndGroupsCount, out roleAssignmentCount, out roleCount, out roleGroupCount))
        {
            command.SetAttribute(RoleAndGroupsSetAttributeName, roleAndGroupsCount);
            command.SetAttribute(RoleAssignmentsAttributeName, roleAssignmentCount);
            command.SetAttribute(RolesAttributeName, roleCount);
            command.SetAttribute(RoleGroupsAttributeName, roleGroupCount);
            Trace.TraceInformation($"Command count usage attributes set in response: {RoleAndGroupsSetAttributeName}={roleAndGroupsCount} + {RoleAssignmentsAttributeName}={roleAssignmentCount} + {RolesAttributeName}={roleCount} + {RoleGroupsAttributeName}={roleGroupCount}");
        }
        else
        {
            // A default timestamp means the latest snapshot was asked for, which matches how
            // SnapshotLoader picks a snapshot.
            var timeComment = cmdSchedule.GetTimestamp() == default(DateTime)
                ? "latest snapshot"
                : $"snapshot from time {cmdSchedule.GetTimestamp()}";
            Trace.TraceWarning($"CommandHandlerHandleDirectoryRoleCountUsage.CreateCountUsageSnapshot. AzureSnapshot {timeComment} not found");
        }

        // Both branches return the same kind of response; only the attributes set on the node
        // differ.
        return new DataResponse(command, false);
    }
}
