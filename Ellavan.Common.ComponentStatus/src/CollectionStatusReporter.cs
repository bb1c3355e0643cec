/*
 * Converts an overall status and its per-item statuses into data-collection results and writes
 * them through a status writer built from two identifiers and a name. Every state goes through
 * StatusMapper first.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.AuditCoreHelpers.DataCollectionStatus;
using Ellavan.Common.ComponentStatus;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class CollectionStatusReporter
{
    private ISubsystemCollectionStatusWriter _statusWriter;

    internal CollectionStatusReporter(Guid firstId, Guid secondId, string name)
    {
        _statusWriter = new SubsystemCollectionStatusManager(firstId, secondId, name);
    }

    internal void ReportStatus(CommonStatus status, List<ItemStatus> itemStatuses)
    {
        // ToDictionary keys on ItemId, so two items with the same ItemId throw ArgumentException,
        // and a null list throws ArgumentNullException.
        var dictionary = itemStatuses.ToDictionary((ItemStatus x) => x.ItemId, (ItemStatus x) => new DataCollectionResult(StatusMapper.MapExecutionState(x.State), x.CreationTime, x.Description));
        _statusWriter.SetStateOfCurrentTime(StatusMapper.MapExecutionState(status.State), status.Description, dictionary);
    }
}
