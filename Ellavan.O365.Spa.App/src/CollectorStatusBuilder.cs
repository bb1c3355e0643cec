/*
 * Builds a CollectorStatus from the current task status and the log levels reported for the
 * managed object and for each host item. The overall state is computed first and per-item states
 * second; both read the same two sources: the object's own reported levels and the per-host level
 * sets. Any failure while building collapses the result to an Error state with no item entries, so
 * callers always get a status object unless the managed object itself is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;

#nullable enable

/// <summary>
///     Статус коллектора.
/// </summary>
internal static class CollectorStatusBuilder
{
    #region Logging

    private static readonly ILog Log = LogManager.GetCurrentClassLogger();

    #endregion Logging

    /// <summary>
    ///     Время ожидания сервиса.
    /// </summary>
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(10);

    /// <summary>
    ///     Получить статус коллектора.
    /// </summary>
    /// <param name="taskStatus">Статус задачи.</param>
    /// <param name="managedObject">Управляемый объект.</param>
    /// <returns>Статус коллектора.</returns>
    public static CollectorStatus BuildCollectorStatus(TaskStatus? taskStatus, LogLevelFilterResult? managedObject)
    {
        Exception? error = null;
        CollectorStatus status = new CollectorStatus();

        if (managedObject is null)
        {
            // A missing managed object is reported as cancellation rather than as an Error status,
            // so callers see the same outcome as an aborted operation.
            throw new OperationCanceledException();
        }

        try
        {
            status.State = GetState(taskStatus,
                                    managedObject.ReportedLogLevels,
                                    managedObject.GetLevelsByHost());

            Dictionary<string, ItemState> itemStates = status.ItemStates;
            Dictionary<string, ItemState> collectorsState = GetItemStatuses(managedObject.ReportedLogLevels,
                                                                            managedObject.GetLevelsByHost());

            // ToDictionary throws if two host keys share an ItemId; that lands in the catch below
            // and yields an Error status with an empty item map.
            itemStates.AddRange(collectorsState);
        }
        catch (Exception ex)
        {
            error = ex;

            Log.Error("Ошибка при получении статуса коллектора.", error);

            status.State = CollectorState.Error.ToString();
            // Clearing drops any entries copied before the failure, so a partial item list is
            // never returned next to the Error state.
            status.ItemStates.Clear();
        }

        return status;
    }

    private static string GetState(TaskStatus? taskStatus,
                                   HashSet<LogEventLevel> managedObjectMessages,
                                   IDictionary<HostItemKey, HashSet<LogEventLevel>> collectorMessages)
    {
        // Starting takes precedence over errors: a starting task with Error levels still reports
        // Initiating. A null task status falls through to the error check.
        if (taskStatus.HasValue && taskStatus == TaskStatus.Starting)
        {
            return CollectorState.Initiating.ToString();
        }

        // One error anywhere marks the whole collector. Example: object levels {Warning}, host A
        // {Error}, host B {Information} gives Error.
        if (HasErrors(managedObjectMessages) || collectorMessages.Values.Any(HasErrors))
        {
            return CollectorState.Error.ToString();
        }

        return CollectorState.OK.ToString();
    }

    private static Dictionary<string, ItemState> GetItemStatuses(
        HashSet<LogEventLevel> managedObjectMessages,
        IDictionary<HostItemKey, HashSet<LogEventLevel>> collectorMessages)
    {
        // Each host entry becomes an item keyed by its ItemId, with a state from the object's
        // levels and that host's own levels.
        Dictionary<string, ItemState> collectorStatuses = collectorMessages.ToDictionary(k => k.Key.ItemId,
                                                                                         v => new ItemState
                                                                                         {
                                                                                             State = GetItemState(managedObjectMessages,
                                                                                                                  v.Value)
                                                                                         });
        return collectorStatuses;
    }

    private static string GetItemState(HashSet<LogEventLevel> managedObjectMessages,
                                       HashSet<LogEventLevel> collectorMessages)
    {
        // An error on the managed object makes every item Error. Continuing the example, host A is
        // Error and host B is OK only if the object's own set has no Error or Critical.
        if (HasErrors(managedObjectMessages) || HasErrors(collectorMessages))
        {
            return ItemStatus.Error.ToString();
        }

        return ItemStatus.OK.ToString();
    }

    /// <summary>
    /// Both Error and Critical count as errors. Lower levels such as Warning never do.
    /// </summary>
    private static bool HasErrors(HashSet<LogEventLevel> messages)
    {
        if (messages.Contains(LogEventLevel.Error))
        {
            return true;
        }

        bool contains = messages.Contains(LogEventLevel.Critical);

        return contains;
    }
}
