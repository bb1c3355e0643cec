/*
 * Turns the teams in a snapshot's team id map into batches of requests for team members or owners.
 * It handles each response by parsing it into a TeamMembership and appending it to the writer. The
 * isOwner flag fixed at construction picks the resource template for every request.
 * ProvideTeamsCollectingBatches is lazy, so the id map must stay open while batches are
 * enumerated. Each task's callback writes through the shared writer when the caller hands it a
 * response.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd.Snapshot
{
	class TeamsMembershipCollectingTaskProvider
	{
		/// <summary>
		/// {0} receives the team ObjectId. Only the owners query selects jobTitle and
		/// onPremisesSyncEnabled, so members parsed from this query get the parser's defaults for
		/// those two fields.
		/// </summary>
		private static readonly string membersResourceTemplate =
			@"/teams/{0}/members?$select=id,displayName,userPrincipalName,email,userType";

		private static readonly string ownersResourceTemplate =
			@"/teams/{0}/owners?$select=id,displayName,userPrincipalName,email,jobTitle,onPremisesSyncEnabled";



		private readonly AzureAdTeamsCollectorSettings _settings;
		private readonly ITransactionalWriter<TeamMembership> _memberWriter;
		private readonly bool _isOwner;
		private readonly AzureSnapshotInfo _snapshotInfo;

		private readonly IFileDataMap<Guid, Team> _teamIdMap;

		private readonly JsonObjectTextConveter<TeamMembership> _jsonObjectTextHelper = new JsonObjectTextConveter<TeamMembership>();

		public TeamsMembershipCollectingTaskProvider(AzureAdTeamsCollectorSettings settings, ITransactionalWriter<TeamMembership> writer, bool isOwner)
		{
			_settings = settings;
			_memberWriter = writer;
			_isOwner = isOwner;
			_snapshotInfo = TeamsCollectorSnapshotHelper.GetAzureSnapshotInfo(_settings, true);

			// The source teams directory is derived from the directory that contains
			// _snapshotInfo.Path, and the target from SnapshotDirectory. Both use the same
			// SnapshotTime.
			var sourceSnapshotTeamsPath = SnapshotRepositoryPathManager.GetTeamsDirectory(System.IO.Path.GetDirectoryName(_snapshotInfo.Path), _snapshotInfo.SnapshotTime);
			var targetSnapshotTeamsDataDirectory = SnapshotRepositoryPathManager.GetTeamsDirectory(_snapshotInfo.SnapshotDirectory, _snapshotInfo.SnapshotTime);

			// --------------------- source Teams map --------------------- 
			var sourceTeamsIdMapAccessor = new TeamsSnapshotManager(sourceSnapshotTeamsPath, targetSnapshotTeamsDataDirectory);
			_teamIdMap = sourceTeamsIdMapAccessor.GetIdMap();
		}

		public IEnumerable<TeamsCollectingBatch> ProvideTeamsCollectingBatches()
		{
			// Example: TeamsWorkBatch is 20 and there are 45 teams, and Chunk yields groups of at
			// most 20. The two full chunks are emitted by the inner check at their 20th team, and
			// the last 5 teams by the check after the inner loop.
			foreach (var batch in _teamIdMap.Chunk(_settings.TeamsSettings.TeamsWorkBatch))
			{
				var tasks = new List<TeamsCollectingBatchTask>();

				int tasksCountInBatch = 0;
				Team team = null;
				foreach (var nextTeam in batch)
				{
					team = nextTeam;
					tasksCountInBatch++;
					var task = ProvideTeamsCollectingTasks(team);
					if (task != null)
					{
						tasks.Add(task);
					}


					if (tasksCountInBatch >= _settings.TeamsSettings.TeamsWorkBatch)
					{
						// Each batch is labelled with the ObjectId of its last team.
						yield return TeamsCollectingBatch.Create(tasks, team.ObjectId);
						// Cleared after yielding, so the tail check does not emit the same tasks a
						// second time.
						tasks.Clear();
						tasksCountInBatch = 0;
						continue;
					}
				}

				if (tasks.Count > 0)
				{
					yield return TeamsCollectingBatch.Create(tasks, team.ObjectId);
				}

			}
		}

		private TeamsCollectingBatchTask ProvideTeamsCollectingTasks(Team team)
		{
			var idResource = string.Format(_isOwner
				? ownersResourceTemplate
				: membersResourceTemplate, team.ObjectId);

			// The team ObjectId is passed as the request's id.
			var request = new BatchRequest(team.ObjectId, idResource, true);
			// The lambda captures this team, so a response lands in the right team's membership
			// whatever order responses arrive in.
			return new TeamsCollectingBatchTask(request, (response) => ProcessMemberGroupResponse(team, response));
		}

		private void ProcessMemberGroupResponse(Team team, BatchResponse response)
		{
			if (ProcessGroupResponseError(response))
			{
				return;
			}

			// An empty but non-null Values list still writes a TeamMembership with no members.
			if (response.Body.Values == null)
			{
				Trace.TraceInformation($"No Values in batch response {response.Request.RequestId}");
				return;
			}

			var membership = new TeamMembership
			{
				ObjectId = team.ObjectId,
			};

			// A failure is traced and not rethrown, so the other responses in the batch are still
			// processed.
			try
			{
				TeamsMembershipJsonParser.Parse(response.Body.Values, membership);
				WriteTeamMembership(membership);
			}
			catch (Exception ex)
			{
				Trace.TraceError("Processing response for teamID {0} failed with error {1}",
					team.ObjectId.ToString(),
					ex.ToString());
			}
		}

		private void WriteTeamMembership(TeamMembership membership)
		{
			// The membership is serialized for the trace only at Verbose level.
			if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
			{
				var rawTeamsMembership = this._jsonObjectTextHelper.ConvertToString(membership);

				Trace.TraceInformation($"Result nembership {rawTeamsMembership}");
			}

			_memberWriter.Append(membership);
		}

		private bool ProcessGroupResponseError(BatchResponse response)
		{
			if (response.Body.Error)
			{
				Trace.TraceInformation(
					$"ProcessGroupResponse finished with Error for request id {response.Request.RequestId}" +
					$" {Environment.NewLine}ErrorCode {response.Body.ErrorCode}" +
					$" {Environment.NewLine}ErrorMessage {response.Body.ErrorMessage}" +
					$"{Environment.NewLine} Request {response.Request.Request}");
				return true;
			}

			return false;
		}


		/// <summary>
		/// Disposes only the team id map; the writer belongs to the caller.
		/// </summary>
		public void Dispose()
		{
			_teamIdMap?.Dispose();
		}
	}
}
