using Ellavan.O365.Spa.AzureApi.GraphApi;
using Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings.Graph.Model;
using System;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings
{
	/// <summary>
	/// Reads MS Graph API directory settings using MS Graph API connection.
	/// </summary>
	public partial class DirectorySettingsBetaReader : DirectorySettingsReaderBase
	{
		/// <summary>
		/// Gets relative path for directory settings
		/// </summary>
		protected static readonly String RelativePath = new Graph.Model.DirectorySettings().RelativePath;

		/// <summary>
		/// Gets MS Graph API Version to use
		/// </summary>
		protected override MsGraphApiVersion GetMsGraphApiVersion()
		{
			// Tenant-wide settings here are read from the Beta endpoint.
			return MsGraphApiVersion.VersionBeta;
		}

		/// <summary>
		/// Gets relative path to directory settings per MS Graph API documentation
		/// <see href="https://learn.microsoft.com/en-us/graph/api/group-list-settings?view=graph-rest-beta" />
		/// </summary>
		protected override String GetRelativePath() => RelativePath;
	}
}
