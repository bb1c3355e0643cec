/*
 * Opens one Graph API connection from the collector settings and runs the teams collector and then
 * the teams membership collector over that same connection. The endpoint configuration comes from
 * the audit system path under the short-term archive and from the scope id. The static
 * GetGraphBatcher builds a paginated batcher from the teams batching settings, with an error
 * policy chosen by a settings flag.
 */
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureAd;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.NationalClouds;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class AzureAdTeamsCollector
	{
		private readonly AzureAdTeamsCollectorSettings _settings;

		public AzureAdTeamsCollector(AzureAdTeamsCollectorSettings settings)
		{
			_settings = settings;
		}

		public void Collect()
		{
			IGraphApiConnection graphApiConnection = GetGraphApiConnection();

			var teamsCollector = new TeamsCollector(_settings, graphApiConnection);
			teamsCollector.Collect();

			// Memberships are collected only after the teams collector has returned, and they
			// reuse the same connection.
			var teamsMembershipCollector = new TeamsMembershipCollector(_settings, graphApiConnection);
			teamsMembershipCollector.Collect();
		}

		private IGraphApiConnection GetGraphApiConnection()
		{
			var repositoryPathManager =
				new RepositoryAzureAdPathManager(_settings.AzureAdSettings.CommonSettings.AuditArchive
					.ShortTermArchivePath);
			// The endpoint configuration depends on both the archive location and the scope, so
			// both settings must be set before Collect.
			ApiEndpointConfig apiEndpointConfig =
				ApiEndpointConfigFactory.Create(repositoryPathManager.GetAuditSystemPath(),
					_settings.AzureAdSettings.ScopeSettings.Id);

			var factory = GraphObjectsApiFactory.GraphObjectsApiFactoryInstance;

			IGraphApiConnection graphApiConnection = factory.CreateGraphApiConnection(_settings.AuthenticatedClient,
				apiEndpointConfig,
				_settings.GraphApiConnectionSettings.GraphApiVersion);
			return graphApiConnection;
		}

		public static VelleNoGraphBatcher GetGraphBatcher(AzureAdTeamsSettings teamsSettings, IGraphApiConnection graphApiConnection)
		{
			BatcherPolicySettings policySettings = new BatcherPolicySettings()
			{
				ErrorRetryCount = teamsSettings.BatchingErrorRetryCount,
				NextLinkWaitTime = teamsSettings.BatchingNextPageWaitTime,
				MandatoryWaitTime = teamsSettings.BatchingMandatoryWaitTime
			};
			IBatcherErrorPolicy errorPolicy;
			// Both policies share the same retry count and wait times; only the retry-after policy
			// also takes a minimum retry-after time.
			if (teamsSettings.BatchingEnsureRetryAfterTime)
			{
				errorPolicy = new RetryAfterBatcherPolicy(policySettings,
					teamsSettings.BatchingMinimumRetryAfterTime);
			}
			else
			{
				errorPolicy = new DefaultBatcherPolicy(policySettings);
			}

			var batcher = new MsGraphPaginatedBatcher(graphApiConnection,
				teamsSettings.MsGraphBatchSize,
				errorPolicy);
			return batcher;
		}
	}
}
