/*
 * Answers a time-range request with the sorted snapshot times for one scope item, paged by the
 * command's batch size. CreateResponseCore reads the command's parameters and passes them to
 * GetSessionsConversion. That method filters the manager's snapshots by time and writes at most
 * one batch of dates into the result node. When more dates remain, it serializes a cookie holding
 * the last date returned, so a later call can resume after it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ellavan.Common.Messaging;
using Ellavan.O365.AzureActivityDataProvider.Teams;
using Ellavan.O365.AzureStateInTimeDataProvider;

internal sealed class DefaultCommandHandler : CommandHandler
{
    /// <summary>
    /// Any exception is traced and then rethrown unchanged, so the caller still sees the failure.
    /// </summary>
    protected override DataResponse CreateResponseCore(Command command, CancellationToken ct)
    {
        try
        {
            var parametersReader = new TimeRangeParametersReader();

            const string description = "GetSessionsCommandHandler: Request received for scope {0}";
            Trace.TraceInformation(description);

            var result = GetSessionsConversion(parametersReader.Read(command) as TimeRangeCommand);
            return result;
        }
        catch (Exception exception)
        {
            Trace.TraceError(string.Format(DataAccessConstants.CommandHandlerFunctionalExceptionMessage, 0), exception);
            throw;
        }
    }

    private DataResponse GetSessionsConversion(TimeRangeCommand command)
    {
        var resultNode = NodeHelper.CreateRootNode();

        var monitoringPlanId = command.MonitoringPlan;
        var scopeItemId = command.ScopeItem;
        SessionsCookie sessionsCookie = null;
        // On a resume call, the plan and scope item come from the cookie, not the command, and only
        // the upper bound of the time range is checked.
        if (command.Cookie != null)
        {
            sessionsCookie = SerializeHelper.Deserialize<SessionsCookie>(command.Cookie);
            monitoringPlanId = sessionsCookie.MonitoringPlanId;
            scopeItemId = sessionsCookie.ScopeItemId;
        }

        // Snapshots are loaded for the scope item resolved above, so on a resume call they come
        // from the cookie's scope item.
        var manager = new TeamsSnapshotInformationManager(SnapshotLoader.GetInformationManager(scopeItemId));
        var listOfDatesToReturn = new List<DateTime>();

        // On a first call both bounds are inclusive. On a resume call the lower limit is the
        // cookie's LastAccessed and is exclusive, so the date that ended the previous batch is not
        // returned again.
        foreach (var snapshotInformation in manager.Snapshots)
        {
            if (sessionsCookie != null)
            {
                if (sessionsCookie.LastAccessed < snapshotInformation.TimeOfSnapshot && command.GetUpperBound() >= snapshotInformation.TimeOfSnapshot)
                {
                    listOfDatesToReturn.Add(snapshotInformation.TimeOfSnapshot);
                }
            }
            else
            {
                if (command.GetLowerBound() <= snapshotInformation.TimeOfSnapshot && command.GetUpperBound() >= snapshotInformation.TimeOfSnapshot)
                {
                    listOfDatesToReturn.Add(snapshotInformation.TimeOfSnapshot);
                }
            }
        }
        
        if (ListValidator.HasItems(listOfDatesToReturn))
        {
            // Sorting puts the earliest dates first, so Take hands out the batch in time order and
            // the cut point stored below is the latest date sent.
            listOfDatesToReturn.Sort();
            NodeHelper.AddSnapshotDates(resultNode, monitoringPlanId, scopeItemId, listOfDatesToReturn.Take(command.BatchSize));
        }

        // More data is signalled only when the matches exceed the batch size; exactly BatchSize
        // matches end the paging.
        var reRunNeeded = listOfDatesToReturn.Count > command.BatchSize;
        NodeHelper.SetBoolAttribute(resultNode, reRunNeeded);
        if (reRunNeeded)
        {
            if (sessionsCookie == null)
            {
                sessionsCookie = new SessionsCookie
                {
                    MonitoringPlanId = monitoringPlanId,
                    ScopeItemId = scopeItemId
                };
            }
            // Example: seven matches with BatchSize 3 return the first three dates and store the
            // third as LastAccessed. The next call then returns the fourth to sixth, and a last
            // call returns the seventh with no rerun.
            sessionsCookie.LastAccessed = listOfDatesToReturn[command.BatchSize - 1];
            NodeHelper.SetBinaryAttribute(resultNode, SerializeHelper.Serialize(sessionsCookie));
        }

        return new DataResponse(resultNode, reRunNeeded);
    }
}
