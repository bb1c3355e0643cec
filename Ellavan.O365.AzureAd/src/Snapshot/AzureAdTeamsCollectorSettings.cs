/*
 * Mutable settings bag for the teams collector. AzureAdSettings supplies the archive path and
 * scope id, while AuthenticatedClient and GraphApiConnectionSettings open the Graph connection. No
 * property is checked here, so an unset one stays null until a consumer reads it.
 */
using Ellavan.Common.AzureApi;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class AzureAdTeamsCollectorSettings
	{
		private AzureAdSettings _azureAdSettings;
		public AzureAdSettings AzureAdSettings
		{
			get { return _azureAdSettings; }
			set
			{
				_azureAdSettings = value;
			}
		}

		private AzureAdTeamsSettings _teamsSettings;
		public AzureAdTeamsSettings TeamsSettings
		{
			get { return _teamsSettings; }
			set
			{
				_teamsSettings = value;
			}
		}

		private string _snapshotDirectory;
		public string SnapshotDirectory
		{
			get { return _snapshotDirectory; }
			set
			{
				_snapshotDirectory = value;
			}
		}

		private IAuthenticatedClient _authenticatedClient;
		public IAuthenticatedClient AuthenticatedClient
		{
			get { return _authenticatedClient; }
			set
			{
				_authenticatedClient = value;
			}
		}

		/// <summary>
		/// Backing field for GraphApiConnectionSettings, whose GraphApiVersion picks the Graph
		/// version for the connection.
		/// </summary>
		private IGraphApiConnectionSettings _graphApiConnection;
		public IGraphApiConnectionSettings GraphApiConnectionSettings
		{
			get { return _graphApiConnection; }
			set
			{
				_graphApiConnection = value;
			}
		}

		private AzureAdSnapshotCollectorResult _snapshotCollectorResult;
		public AzureAdSnapshotCollectorResult SnapshotCollectorResult
		{
			get { return _snapshotCollectorResult; }
			set
			{
				_snapshotCollectorResult = value;
			}
		}
	}
}
