/*
 * Collects Teams ownership and membership into the snapshot. Collect opens two transactional
 * writers and runs owners, then members, through GetCollectingTaskProvider, committing each writer
 * as soon as its pass ends. A finally block disposes the writers and providers whether or not a
 * pass failed. Each pass sends batches of requests through the Graph batcher with global retries
 * and routes each response back to its task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Module;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd.Snapshot
{
	internal class TeamsMembershipCollector
	{
		private readonly AzureAdTeamsCollectorSettings _settings;
		private readonly IGraphApiConnection _connection;

		public TeamsMembershipCollector(AzureAdTeamsCollectorSettings settings, IGraphApiConnection connection)
		{
			_settings = settings;
			_connection = connection;
		}

		public void Collect()
		{
			ITransactionalWriter<TeamMembership> membersWriter = null;
			ITransactionalWriter<TeamMembership> ownerWriter = null;

			TeamsMembershipCollectingTaskProvider membersTaskProvider = null;
			TeamsMembershipCollectingTaskProvider ownersTaskProvider = null;

			try
			{
				var teamsSnapshotManager = new TeamsSnapshotManager(
					SnapshotRepositoryPathManager.GetTeamsDirectory(_settings.SnapshotDirectory, _settings.SnapshotCollectorResult.SnapshotTime), null);


				membersWriter = teamsSnapshotManager.CreateTeamMembershipWriter();
				ownerWriter = teamsSnapshotManager.CreateTeamOwnershipWriter();

				ownersTaskProvider = GetCollectingTaskProvider(ownerWriter, true);
				// Owners are committed before members are fetched. If the members pass throws,
				// ownership is already stored while membership is left uncommitted.
				ownerWriter.Commit();


				membersTaskProvider = GetCollectingTaskProvider(membersWriter, false);
				membersWriter.Commit();
			}
			catch (Exception ex)
			{
				Trace.TraceError("Collecting Teams membership failed with error {0}", ex);
				// Rethrown after tracing, so the caller still sees the failure.
				throw;
			}
			finally
			{
				ownerWriter?.Dispose();
				membersWriter?.Dispose();

				// Providers are disposed after the writers; each keeps its source team id map open
				// until this point.
				ownersTaskProvider?.Dispose();
				membersTaskProvider?.Dispose();
			}
		}

		private TeamsMembershipCollectingTaskProvider GetCollectingTaskProvider(ITransactionalWriter<TeamMembership> writer, bool isOwner)
		{
			var graphBatcher = AzureAdTeamsCollector.GetGraphBatcher(_settings.TeamsSettings, _connection);

			var taskProvider = new TeamsMembershipCollectingTaskProvider(_settings, writer, isOwner);

			foreach (var batch in taskProvider.ProvideTeamsCollectingBatches())
			{
				var request = batch.Tasks.Select(task => task.Request).ToList();

				var result = new List<BatchResponse>();
				try
				{
					// Example: with GlobalRetryTimeoutSec 30, the retry callback sleeps 30 * 1000
					// = 30000 ms before the next attempt. GlobalRetryCount is passed as the retry
					// count.
					var retryExecutionResult = RetryExecutionPolicy.Execute(() =>
						{
							return graphBatcher.ExecuteBatchGet(request).ToList();
						},
						_settings.TeamsSettings.GlobalRetryCount,
						executeException =>
						{
							Trace.TraceInformation(
								string.Format("[TeamsMembershipProcessor] Batches counter exhausted. Starting GLOBAL RETRYING after {0} second(s)",
									_settings.TeamsSettings.GlobalRetryCount) + executeException.ToString());

							{
								Trace.TraceInformation(
									$"[TeamsMembershipProcessor] GLOBAL retrying...(After {_settings.TeamsSettings.GlobalRetryTimeoutSec} second(s)");

								System.Threading.Thread.Sleep(
									_settings.TeamsSettings.GlobalRetryTimeoutSec * 1000);
							}
						});

					if (retryExecutionResult != null)
					{
						result.AddRange(retryExecutionResult);
					}
				}
				catch (AzureAdAuthenticationException)
				{
					// Authentication errors abort the whole collection. Any other error is traced
					// and leaves result empty, so no task in that batch processes a response and
					// its teams get no record.
					throw;
				}
				catch (Exception ex)
				{
					Trace.TraceError("Collecting Teams membership compelted with error " + ex.ToString());
				}


				// ToDictionary throws ArgumentException if two tasks share an Id.
				var dictRequests = batch.Tasks.ToDictionary(task => task.Id);
				foreach (var response in result)
				{
					// Responses whose request id matches no task are skipped.
					if (!dictRequests.TryGetValue(response.Request.RequestId, out var task))
					{
						continue;
					}

					task.ProcessResponse(response);
				}
			}

			// The provider is returned so Collect can dispose its map after the writer is
			// committed.
			return taskProvider;
		}
	}
}
