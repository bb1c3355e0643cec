/*
 * Runs the teams part of a snapshot: it opens a team writer in the snapshot's teams directory,
 * takes request batches from TeamsCollectingTaskProvider, and sends each batch through the Graph
 * batcher with retries. Replies are matched back to their tasks by request id. The writer is
 * committed only after every batch has been handled. An authentication failure escapes without a
 * commit, and in every case the writer and provider are disposed.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
	using Auditing.Services;
	using Common.AzureApi;
	using Common.MicrosoftGraph;
	using Common.Services.IO;
	using Ellavan.Common.AzureApi.Common;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;

	internal class TeamsCollector
	{
		private readonly AzureAdTeamsCollectorSettings _settings;
		private readonly IGraphApiConnection _graphApiConnection;

		public TeamsCollector(AzureAdTeamsCollectorSettings settings, IGraphApiConnection graphApiConnection)
		{
			_settings = settings;
			_graphApiConnection = graphApiConnection;
		}

		public void Collect()
		{
			ITransactionalWriter<Team> writer = null;

			TeamsCollectingTaskProvider itemsProvider = null;

			try
			{
				var batcher = AzureAdTeamsCollector.GetGraphBatcher(_settings.TeamsSettings, _graphApiConnection);

				var teamsSnapshotManager = new TeamsSnapshotManager(
					SnapshotRepositoryPathManager.GetTeamsDirectory(
						_settings.SnapshotDirectory,
						_settings.SnapshotCollectorResult.SnapshotTime));
				writer = teamsSnapshotManager.CreateTeamWriter();

				itemsProvider = new TeamsCollectingTaskProvider(_settings, writer);

				// Teams collecting work here.
				foreach (var batch in itemsProvider.ProvideTeamsCollectingBatches())
				{
					var requests = batch.Tasks.Select(_ => _.Request).ToList();

					var batchResponses = new List<BatchResponse>();
					try
					{
						// The retry callback logs the failure and sleeps GlobalRetryTimeoutSec
						// seconds; a setting of 30 sleeps 30000 ms.
						var responses = RetryExecutionPolicy.Execute(
							() => batcher.ExecuteBatchGet(requests).ToList(),
							_settings.TeamsSettings.GlobalRetryCount,
							e =>
							{
								Trace.TraceInformation($"Request failed {_settings.TeamsSettings.GlobalRetryCount} time. {e.ToString()}");
								Trace.TraceInformation($"Sleeping for timeout {_settings.TeamsSettings.GlobalRetryTimeoutSec}");
								System.Threading.Thread.Sleep(_settings.TeamsSettings.GlobalRetryTimeoutSec * 1000);
							});

						if (responses != null)
						{
							batchResponses.AddRange(responses);
						}
					}
					catch (Common.AzureApi.GraphApi.AzureAdAuthenticationException)
					{
						// Authentication failures are rethrown, so Collect ends and the finally
						// block disposes the writer without a commit.
						throw;
					}
					catch (Exception e)
					{
						// Unhandled exceptions from batcher should not perform Snapshot to abort.
						// Teams collecting will stop, but Snapshot should continue work.
						Trace.TraceError(
							"Unable to retrieve Batch response for " +
							"Graph request \"https://graph.microsoft.com/v1.0/{$batch}\" with some unexpected error. " +
							"Exception: " + e.ToString());
					}

					// ToDictionary throws if two tasks in one batch share an Id. When the batch
					// call failed, batchResponses is empty and the loop moves on to the next
					// batch.
					var tasksDictionary = batch.Tasks.ToDictionary(_ => _.Id);
					foreach (var response in batchResponses)
					{
						TeamsCollectingBatchTask task;
						// Task can be null if there was invalid JSON or exceptions.
						// In this case we just ignore the task.
						if (tasksDictionary.TryGetValue(response.Request.RequestId, out task))
						{
							task.ProcessResponse(response);
						}
					}
				}

				// Commit comes only after the loop finishes; any exception escaping the loop
				// leaves the written teams uncommitted.
				writer.Commit();
			}
			finally
			{
				if (writer != null)
					writer.Dispose();

				if (itemsProvider != null)
					itemsProvider.Dispose();
			}
		}
	}
}
