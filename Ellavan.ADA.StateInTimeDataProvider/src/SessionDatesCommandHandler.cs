/*
 * Answers a command by listing snapshot dates for each container configuration. If the command
 * names a configuration, only that one is used; otherwise every configuration is read for an id
 * taken from resources. For each configuration the handler gathers snapshot times and session end
 * times, sorts them, filters them by the cookie's range and adds them under the root node. Any
 * exception is traced and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.StateInTimeDataProvider;
using Ellavan.ADA.StateInTimeDataProvider.CoreTransport;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Messaging;

internal sealed class SessionDatesCommandHandler : CommandHandler
{
    protected override DataResponse CreateResponseCore(Command command, CancellationToken cancellationToken)
    {
        try
        {
            CommandParametersReader reader = new CommandParametersReader();
            Trace.TraceInformation(ResourceStrings.GetString(-655396808));
            DataResponse response = CreateResponse(reader.ReadCommandParameters(command));
            return response;
        }
        catch (Exception ex)
        {
            Trace.TraceError(string.Format(ResourceStrings.GetString(-655396782), ResourceStrings.GetString(-655396709), 1), ex);
            // The bare throw keeps the original stack trace for the caller.
            throw;
        }
    }

    private DataResponse CreateResponse(CommandParametersContainer parameters)
    {
        IACNode root = AuditNodeHelper.CreateRootNode();
        List<CommonContainerConfiguration> configurations = new List<CommonContainerConfiguration>();
        CommonContainerConfiguration commonContainerConfiguration;
        // No configuration in the parameters means all configurations found for the resource id
        // are processed.
        if ((commonContainerConfiguration = parameters.CommonContainerConfiguration) == null)
        {
            ContainerConfigurationReader reader = new ContainerConfigurationReader(false);
            configurations.AddRange(reader.Read(new Guid(ResourceStrings.GetString(-655396714))));
        }
        else
        {
            configurations.Add(commonContainerConfiguration);
        }
        SessionsCookie cookie = SerializeHelper.Deserialize<SessionsCookie>(parameters.Cookie);
        foreach (CommonContainerConfiguration item in configurations)
        {
            IEnumerable<SnapshotMetadataInfo> snapshots = SnapshotStorage.ReadSnapshotsMetadata(item);
            // Snapshots without metadata contribute their snapshot time, and those with metadata
            // contribute their session end. Duplicates are removed within each group but not
            // across the two, so a time present in both appears twice.
            List<DateTime> list = snapshots.Where((SnapshotMetadataInfo a) => a.Metadata == null).Select((SnapshotMetadataInfo a) => a.Snapshot.TimeOfSnapshot).Distinct()
                .ToList();
            list.AddRange(snapshots.Where((SnapshotMetadataInfo a) => a.Metadata != null).Select((SnapshotMetadataInfo a) => a.Metadata.SessionEnd).Distinct());
            list.Sort();
            List<DateTime> filteredDates = new List<DateTime>();
            foreach (DateTime date in list)
            {
                // Bounds are inclusive only when From < To. If From >= To, including From == To,
                // every date is kept.
                if (cookie.From < cookie.To)
                {
                    if (cookie.From <= date && date <= cookie.To)
                    {
                        filteredDates.Add(date);
                    }
                }
                else
                {
                    filteredDates.Add(date);
                }
            }
            // A configuration with no remaining dates adds no node to the response.
            if (ListChecks.HasElements(filteredDates))
            {
                AuditNodeHelper.AddSnapshotDates(root, item.Id, filteredDates);
            }
        }
        return new DataResponse(root, false);
    }
}
