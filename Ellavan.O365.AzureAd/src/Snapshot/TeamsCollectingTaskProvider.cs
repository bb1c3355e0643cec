/*
 * Turns the stored team map of a snapshot into batches of Graph requests and writes each valid
 * team from the replies to a transactional writer. ProvideTeamsCollectingBatches lazily walks the
 * map, skips teams the filter rejects, and wraps one request per team with a callback that holds
 * that team. When the caller hands a reply to that callback, ProcessTeams drops errors and
 * malformed bodies, checks that the returned id matches the team's ObjectId, parses the fields and
 * appends the team. The writer belongs to the caller, while the map and filter are released by
 * Dispose.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
	using Auditing.Services;
	using Common.AzureApi.Common;
	using Common.AzureApi.JSON;
	using Common.MicrosoftGraph;
	using Common.Services;
	using Common.Services.IO;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using AuditDataModel.AzureAd;

	internal class TeamsCollectingTaskProvider : IDisposable
	{
		/// <summary>
		/// Built once, so that every request selects exactly the fields TeamsJsonParser supports,
		/// e.g. "teams/{0}?$select=a,b" for two supported fields.
		/// </summary>
		private static readonly string TeamsGraphRequestFormat =
			"teams/{0}?$select=" + String.Join(",", TeamsJsonParser.SupportedFields);

		private readonly AzureAdTeamsCollectorSettings _settings;
		private readonly ITransactionalWriter<Team> _writer;
		private readonly AzureSnapshotInfo _azureSnapshotInfo;
		/// <summary>
		/// Map loaded from the snapshot, keyed by object id and built through
		/// TeamGroupConverter.Convert.
		/// </summary>
		private readonly IFileDataMap<Guid, Team> _teamsMap;
		private readonly IFilter<Team> _filter;
		private readonly JsonObjectTextConveter<Team> _converter = new JsonObjectTextConveter<Team>();

		public TeamsCollectingTaskProvider(
			AzureAdTeamsCollectorSettings settings,
			ITransactionalWriter<Team> writer)
		{
			_settings = settings;
			_writer = writer;

			_azureSnapshotInfo = TeamsCollectorSnapshotHelper.GetAzureSnapshotInfo(
				_settings);

			_teamsMap = TeamsMapHelper.GetMap<Guid, Team>(
				_azureSnapshotInfo,
				TeamGroupConverter.Convert,
				TeamsMapHelper.ObjectIdMapSuffix);

			// Keyed on ObjectId; items for which Filter returns true are left out of collection.
			_filter = new UniqueFilter<Team, Guid>(_ => _.ObjectId);
		}

		/// <summary>
		/// Gets all data from JSON map file.
		/// </summary>
		/// <returns>The enumerator an items from JSON map.</returns>
		private IEnumerable<Team> GetItemsToCollect()
		{
			return
				from item in _teamsMap
				where !_filter.Filter(item)
				select item;
		}

		/// <summary>
		/// Counts every team taken from the map and yields a batch each time the count reaches
		/// TeamsWorkBatch. Each batch is tagged with the ObjectId of its last team. For example, 45
		/// teams with TeamsWorkBatch 20 give batches of 20, 20 and 5. A setting below 1 gives one
		/// team per batch.
		/// </summary>
		public IEnumerable<TeamsCollectingBatch> ProvideTeamsCollectingBatches()
		{
			var allItems = GetItemsToCollect().GetEnumerator();

			var batchTasks = new List<TeamsCollectingBatchTask>();
			var currentNumber = 0;

			Team currentItem = null;

			while (allItems.MoveNext())
			{
				currentItem = allItems.Current;

				currentNumber++;

				var task = CreateBatchTask(currentItem);
				if (task != null)
				{
					batchTasks.Add(task);
				}

				if (currentNumber < _settings.TeamsSettings.TeamsWorkBatch)
					continue;

				yield return TeamsCollectingBatch.Create(batchTasks, currentItem.ObjectId);

				batchTasks.Clear();
				currentNumber = 0;
			}

			// Emits the final partial batch. For an empty map nothing is yielded, which is why
			// currentItem can still be null here without being read.
			if (batchTasks.Count > 0)
			{
				yield return TeamsCollectingBatch.Create(batchTasks, currentItem.ObjectId);
			}
		}

		private TeamsCollectingBatchTask CreateBatchTask(Team item)
		{
			var request = new BatchRequest(
				item.ObjectId,
				string.Format(TeamsGraphRequestFormat, item.ObjectId.ToString()),
				skipMs:true);
			
			// The closure keeps the team from the map so that its ObjectId can be checked against
			// the reply later.
			Action<BatchResponse> action = response => ProcessTeams(item, response);

			return new TeamsCollectingBatchTask(request, action);
		}

		/// <summary>
		/// Any rejected reply is logged and dropped, and the team is then missing from the
		/// snapshot. Only a body with exactly one value whose id matches the expected team reaches
		/// the writer.
		/// </summary>
		private void ProcessTeams(Team oldTeam, BatchResponse response)
		{
			// Processing error.
			if (ProcessErrors(response))
			{
				return;
			}

			if (response.Body.Values == null)
			{
				Trace.TraceInformation($"Request {response.Request.RequestId} returned empty response.");
				return;
			}

			var responses = response.Body.Values.ToList();
			if (responses.Count != 1)
			{
				Trace.TraceInformation(
					$"Request {response.Request.RequestId} has {responses.Count} responses. This is wrong for this request. " + 
					"Get full logs for more information.");
				return;
			}

			Team newTeam;
			if (!TryGetValidTeamFromResponse(responses[0].GetNodeValue(), oldTeam, out newTeam))
			{
				return;
			}

			WriteValidTeam(newTeam);
		}

		/// <summary>
		/// The expected team supplies only the id to compare against. The result starts as a new
		/// Team that holds only that id, and the parser fills in the rest. Any exception, including
		/// one from parsing, is logged and reported as false, so one bad reply never stops the
		/// batch.
		/// </summary>
		private static bool TryGetValidTeamFromResponse(
			JsonNode node, 
			Team expectedTeam, 
			out Team response)
		{
			try
			{
				string response_id;
				if (!node.TryGetValue("id",out response_id))
				{
					Trace.TraceWarning($"Response for request {expectedTeam.ObjectId.ToString()} " + 
						"does not contains \"id\" field. Group will be skipped in collection. " +
						"Get full logs for more information.");
					response = null;

					return false;
				}

				Guid id;
				if (!Guid.TryParse(response_id, out id))
				{
					Trace.TraceWarning(
						$"Response for request \"{expectedTeam.ObjectId}\" " + 
						$"gave response with id \"{response_id ?? String.Empty}\" which is invalid. " + 
						"Group will be skipped in collection. " +
						"Get full logs for more information.");
					response = null;

					return false;
				}

				if (id != expectedTeam.ObjectId)
				{
					Trace.TraceWarning(
						$"Response for request \"{id}\" does not match with initial request \"{expectedTeam.ObjectId}\". " + 
						"Group will be skipped in collection. " +
						"Get full logs for more information.");
					response = null;

					return false;
				}

				response = new Team
				{
					ObjectId = id,
				};

				TeamsJsonParser.Parse(node, response);

				return true;
			}
			catch (Exception e)
			{
				Trace.TraceError(
					"Unable to retrieve team from response with initial request id \"{0}\". Exception:\r\n{1}",
					expectedTeam.ObjectId.ToString(), 
					e.ToString());

				response = null;

				return false;
			}
		}

		private void WriteValidTeam(Team team)
		{
			// Serializing the team is done only at verbose trace level, so normal runs do not pay
			// for the conversion.
			if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
			{
				var from_service_as_text = _converter.ConvertToString(team);

				Trace.TraceInformation($"Team has been received from MS Graph request:\r\n{from_service_as_text}");
			}

			_writer.Append(team);
		}

		/// <summary>
		/// Processes the errors.
		/// </summary>
		/// <param name="response">The response.</param>
		private bool ProcessErrors(BatchResponse response)
		{
			if (!response.Body.Error)
			{
				return false;
			}

			var errorAsLog =
				$"Team with request id {response.Request.RequestId} has response with error. " + 
				$"Error code: {response.Body.ErrorCode}; " + 
				$"Error message: {response.Body.ErrorMessage}; " +
				$"Request: {response.Request.Request}";

			Trace.TraceInformation(errorAsLog);

			return true;
		}

		/// <summary>
		/// The writer is not disposed here because the caller that passed it in still has to commit
		/// it.
		/// </summary>
		public void Dispose()
		{
			if (_teamsMap != null)
				_teamsMap.Dispose();

			if (_filter != null)
				_filter.Dispose();
		}
	}
}
