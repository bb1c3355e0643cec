/*
 * Applies one page of an Azure AD delta query for teams to real-time storage, and answers an
 * ItemDuplicates command. ProcessDelta loads the page's changes and parses them one at a time. It
 * looks up the team ids through batched Microsoft Graph requests (internal id and visibility),
 * writes those values onto each change, stores the changes and commits. The page's delta link is
 * saved afterwards, even when processing failed. The command handler reads the command's
 * parameters and returns a response node filled from the monitoring plan and scope id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Auditing.Services;
using Ellavan.Common.AzureApi;
using RetryExecutionPolicy = Ellavan.Common.AzureApi.RetryExecutionPolicy;
using Ellavan.Common.AzureApi.DiffQuery;
using Ellavan.Common.AzureAd;
using Ellavan.Common.Messaging;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.Services;
using Ellavan.O365.AzureActivityDataProvider;
using Ellavan.O365.AzureActivityDataProvider.CoreTransport;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.DiffQuery;
using Ellavan.O365.AzureAd.DiffQuery.Repository;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAdAuditDataModel;
using AzureAdTeams = Ellavan.O365.AzureAd.Snapshot.Team;

/// <summary>
/// Holds one Graph connection, shared by the query helper and the batcher, for every page it
/// processes.
/// </summary>
internal sealed class AzureAdTeamDeltaProcessor
{
    readonly DeltaLinkStorage linkStorage;
    readonly Action<string> callProgress;
    readonly DateTime tryTime;
    readonly DiffQuerySettings querySettings;
    readonly DumpsWriter<AzureAdChange> dumpsWriter;
    readonly AzureAdQueryHelper azureAdQueryHelper;
    readonly IDumpsFileInfoProvider dumpsFileInfoProvider;
    readonly AzureAdTeamsSettings _settings;
    readonly VelleNoGraphBatcher _graphBatcher;
    List<AzureAdChange> _buffer;

    /// <summary>
    /// Builds the Graph connection from the authenticated client, the endpoint config and the Graph
    /// API version in querySettings, and creates the helper and batcher from that one connection.
    /// </summary>
    public AzureAdTeamDeltaProcessor(DeltaLinkStorage linkStorage, IAuthenticatedClient authenticatedClient, Action<string> callProgress, Guid monitoringPlan, string monitorProductIdOrName, DateTime tryTime, DiffQuerySettings querySettings, ApiEndpointConfig _apiEndPointConfig)
    {
        this.linkStorage = linkStorage;
        this.callProgress = callProgress;
        this.tryTime = tryTime;
        this.querySettings = querySettings;

        var connection = GraphObjectsApiFactory.GraphObjectsApiFactoryInstance.CreateGraphApiConnection(
            authenticatedClient,
            _apiEndPointConfig,
            querySettings.GraphApiVersion);
        azureAdQueryHelper = new AzureAdQueryHelper(connection);

        _settings = global::Ellavan.O365.AzureAd.AzureAdTeamsSettingsManager.GetSettings(monitorProductIdOrName);
        // The batch size is doubled before GetGraphBatcher receives the settings (for example 10
        // becomes 20).
        _settings.MsGraphBatchSize = _settings.MsGraphBatchSize * 2;

        _graphBatcher = AzureAdTeamsCollector.GetGraphBatcher(_settings, connection);
    }

    /// <summary>
    /// Returns what LoadChanges reported for the page, or false if an exception came before that
    /// call returned.
    /// </summary>
    public Boolean ProcessDelta(RealTimeStorage dataStorage, DiffQueryPage page, DateTime changesDueDate)
    {
        AzureAdDiffChangeProcessor changeProcessor = null;

        string deltaLink = null;
        Boolean stop = false;
        try
        {
            // This shortened text is used only for tracing; the full page.DeltaLink is what gets
            // saved.
            deltaLink = page.DeltaLink.SafeSubstringFromBegining(100) + "Delta link to NzSpecial or nzspecial: ";
            Trace.TraceInformation(" " + deltaLink);

            changeProcessor = new AzureAdDiffChangeProcessor(querySettings, azureAdQueryHelper, dataStorage);
            stop = changeProcessor.LoadChanges(page.DiffQueryValue);

            var listItems = new List<IObjectPropertiesContext>();
            Boolean dataRead = false;
            // A failure on one change is logged and reported, and the loop goes on: the processor
            // has already moved past the change that threw.
            do
            {
                try
                {
                    IObjectPropertiesContext update;
                    // The loop runs while TryProcessNextChange returns true; a step that yields no
                    // update adds nothing.
                    dataRead = changeProcessor.TryProcessNextChange(out update);
                    if (update != null)
                    {
                        listItems.Add(update);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Failed to parse objects. Delta Link: {0}; Diff query value: {1}; Exception: {2}", page.DeltaLink ?? String.Empty, page.DiffQueryValue ?? String.Empty, ex.ToString());
                    callProgress(ex.Message);
                    dataRead = true;
                }
            } while (dataRead);

            // With no parsed changes the code goes straight to Commit.
            if (ListExtensions.HasItems(listItems))
            {
                // Changes are grouped by ObjectId, so every change for the same team receives the
                // translated values.
                var dictListItems = listItems.ToLookup(d => d.ObjectId);

                // Each distinct team id is resolved once. Changes whose team is not returned by
                // GetTeams (missing, failed or mismatched response) are never passed to
                // dataStorage.Update.
                foreach (var entry in GetTeams(dictListItems.Select(g => g.Key)))
                {
                    Trace.TraceInformation("Translated. Team id (aad id): {0}; internal team id: {1}", entry.ObjectId, entry.InternalId);

                    foreach (var listEntry in dictListItems[entry.ObjectId])
                    {
                        listEntry.UpdatePropertyValue(AzureAdTeamsConstants.TeamInternalIdPropertyName, entry.InternalId);
                        if (!string.IsNullOrEmpty(entry.Visibility)) {
                            // The comparison ignores case and stores the bool as text: "private"
                            // gives "True" and "Public" gives "False". An empty or null visibility
                            // leaves the property as it was.
                            listEntry.UpdatePropertyValue(AzureAdTeamsConstants.IsPrivatePropertyName, ("Private".EqualsOrdinalIgnoreCase(entry.Visibility)).ToString());
                        }

                        dataStorage.Update(listEntry);
                    }
                }
            }

            // Commit runs only after every update; an exception anywhere earlier skips it and
            // lands in the catch below.
            dataStorage.Commit();
        }
        catch (Exception ex)
        {
            Trace.TraceError("Failed to process batched objects. Delta Link: {0}; Diff query value: {1}; Exception: {2}", page.DeltaLink ?? String.Empty, page.DiffQueryValue ?? String.Empty, ex.ToString());
            callProgress(String.Format(Ellavan.O365.AzureAd.Resources.Resources.AzureAuditDataProcessingError, ex.Message));
        }

        // !!! WARNING - saving of Delta Link should be absolutely the last operation in DQ processing !!!
        linkStorage.Save(page.DeltaLink);

        // deltaLink is still null only if the try failed before it was built; then the full link,
        // or an empty string, is traced instead.
        Trace.TraceInformation("Updating complete. Current Delta Link:\n" + (deltaLink ?? page.DeltaLink ?? String.Empty));
        return stop;
    }

    /// <summary>
    /// Sends one request per team id and uses the id as the request id, so each response can be
    /// matched to its team. Requests go out in chunks of TeamsWorkBatch. For example, with a chunk
    /// size of 20, 45 ids are sent as batches of 20, 20 and 5. The result holds only the teams
    /// whose responses parse.
    /// </summary>
    public List<AzureAdTeams> GetTeams(IEnumerable<Guid> teamsIdsToFind)
    {
        List<Ellavan.Common.MicrosoftGraph.BatchRequest> batchRequests = new List<Ellavan.Common.MicrosoftGraph.BatchRequest>();
        List<BatchResponse> execBatchResponses = new List<BatchResponse>();
        foreach (var teamId in teamsIdsToFind)
        {
            batchRequests.Add(new Ellavan.Common.MicrosoftGraph.BatchRequest(teamId, string.Format("/teams/{0}?$select=internalId,id,visibility", teamId.ToString()), true));

            if (batchRequests.Count >= _settings.TeamsWorkBatch)
            {
                ExecuteBatchWithRetry(batchRequests, execBatchResponses);
                // The list is emptied after each flush so it can be reused for the next chunk; the
                // final partial chunk is sent below.
                batchRequests.Clear();
            }
        }

        if (batchRequests.Count > 0)
        {
            ExecuteBatchWithRetry(batchRequests, execBatchResponses);
        }

        var result = new List<AzureAdTeams>();
        foreach (var teamResponse in execBatchResponses)
        {
            var newTeam = ParseGetTeamsBatchResponse(teamResponse.Request.RequestId, teamResponse);
            if (newTeam != null)
            {
                result.Add(newTeam);
            }
        }

        return result;
    }

    /// <summary>
    /// Runs one batch through RetryExecutionPolicy and appends its responses. If the policy still
    /// throws, the error is traced and reported and no responses are added for that chunk, so those
    /// teams' changes are dropped by ProcessDelta.
    /// </summary>
    private void ExecuteBatchWithRetry(List<Ellavan.Common.MicrosoftGraph.BatchRequest> batchRequests, List<BatchResponse> execBatchResponses)
    {
        try
        {
            // ToList is inside the retried delegate, so failures raised while enumerating the
            // responses are retried as well.
            var data = RetryExecutionPolicy.Execute(
                    () => _graphBatcher.ExecuteBatchGet(batchRequests).ToList(),
                    _settings.GlobalRetryCount,
                    ex =>
                        {
                            Trace.TraceInformation(string.Format("Retry global 1 in 1 minute {0}", _settings.GlobalRetryCount) + ex.ToString());
                            Trace.TraceInformation(string.Format("Waiting {0} seconds.", _settings.GlobalRetryTimeoutSec));

                            // Blocks the calling thread between attempts; a setting of 60 sleeps
                            // 60000 ms.
                            System.Threading.Thread.Sleep(_settings.GlobalRetryTimeoutSec * 1000);
                        });

            if (data != null)
            {
                execBatchResponses.AddRange(data);
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError("Scope Monitoring. Global error in ExecuteBatchGet: " + ex.ToString());
            callProgress(String.Format(Ellavan.O365.AzureAd.Resources.Resources.AzureAuditDataProcessingError, ex.Message));
        }
    }

    /// <summary>
    /// Turns one batch response into a team, or returns null when the body has no values, does not
    /// have exactly one value, or lacks a usable id or internalId.
    /// </summary>
    private AzureAdTeams ParseGetTeamsBatchResponse(Guid objectId, BatchResponse response)
    {
        AzureAdTeams result;

        // Traces the error code, message and request when the body reports an error.
        CheckResponseForError(response);
        if (response.Body.Values == null)
        {
            Trace.TraceInformation("QTr No batch values for Object ID: {0}; skipping", response.Request.RequestId);
            return null;
        }

        var itemResults = response.Body.Values.ToList();
        if (itemResults.Count != 1)
        {
            Trace.TraceInformation("QTr Unexpected number of batch results for Object ID: {0}; Received: {1}; skipping", response.Request.RequestId, itemResults.Count);
            return null;
        }

        var tree = itemResults[0].GetNodeValue();
        string idAsString;

        try
        {
            if (!tree.TryGetValue("id", out idAsString))
            {
                Trace.TraceWarning("No Id returned for team with ObjectId: " + objectId.ToString() + "; probably deleted. Skipping it and returning null.");
                result = null;
                return result;
            }

            Guid parsedObjectId;
            if (!Guid.TryParse(idAsString, out parsedObjectId))
            {
                Trace.TraceWarning("Cannot parse Id returned for team with ObjectId: " + objectId.ToString() + ". Returned id is: " + (idAsString ?? string.Empty) + ". Skipping it and returning null.");
                result = null;
                return result;
            }

            // The id returned by Graph must equal the requested id, so a value is never attached
            // to another team's changes.
            if (parsedObjectId != objectId)
            {
                Trace.TraceWarning("Id returned for team " + parsedObjectId.ToString() + " doe not match requested ObjectId: " + objectId.ToString() + ". Skipping it and returning null.");
                result = null;
                return result;
            }

            string teamInternalId;
            if (!tree.TryGetValue("internalId", out teamInternalId))
            {
                Trace.TraceWarning("No Internal id returned for team with Id: " + parsedObjectId.ToString() + ". Skipping it and returning null.");
                result = null;
                return result;
            }

            string visibility;
            if (tree.TryGetValue("visibility", out visibility))
            {
                Trace.TraceWarning("No Visibility returned for team with Id: " + parsedObjectId.ToString() + ".It'll be set to false");
            }

            // Visibility stays null when the response has none, and ProcessDelta then leaves the
            // IsPrivate property unchanged.
            result = new AzureAdTeams() { ObjectId = parsedObjectId, InternalId = teamInternalId, Visibility = visibility };
        }
        catch (Exception e)
        {
            Trace.TraceError("Failed to process batch response for object id: {0}\r\n. Exception: {1}", objectId.ToString(), e.ToString());
            result = null;
        }

        return result;
    }

    /// <summary>
    /// Returns true and traces the details when the response body is flagged as an error.
    /// </summary>
    private Boolean CheckResponseForError(BatchResponse response)
    {
        if (response.Body.Error)
        {
            Trace.TraceInformation("QTr Request has failed RequestId: " + response.Request.RequestId + "; Code: " + response.Body.ErrorCode + "; Message: " + response.Body.ErrorMessage + "; Request: " + response.Request.Request);
            return true;
        }

        return false;
    }
}

/// <summary>
/// Handles the ItemDuplicates command by reading the command's parameters and building the response
/// node.
/// </summary>
internal sealed class ItemDuplicatesCommandHandler : Ellavan.Common.Messaging.CommandHandler
{
    public ItemDuplicatesCommandHandler()
    {
        Trace.TraceInformation("Created CommandHandler AzureActivityDataProvider");
    }

    protected override DataResponse CreateResponseCore(Command command, System.Threading.CancellationToken token)
    {
        Trace.TraceInformation("AzureActivityDataProvider Processing command {0}", command.Name);
        var parameters = new CommandParametersReader().ReadCommandParameters(command);
        return CreateResponse(parameters);
    }

    DataResponse CreateResponse(CommandParametersContainer parameters)
    {
        // The response is returned as not acknowledged.
        const bool responseAcknowledged = false;
        var response = ACNodeFactory.CreateNode("Response", "ItemDuplicates");
        var monitoringPlan = parameters.MonitoringPlan;
        var scopeId = parameters.ScopeId;

        // The node created above is passed in here together with the monitoring plan and scope id
        // from the command parameters.
        Ellavan.O365.AzureAd.AzureAdHelper.ScopeItemHelper.PrepareItemDuplicatesResponse(response, monitoringPlan, scopeId);

        return new DataResponse(response, responseAcknowledged);
    }
}
