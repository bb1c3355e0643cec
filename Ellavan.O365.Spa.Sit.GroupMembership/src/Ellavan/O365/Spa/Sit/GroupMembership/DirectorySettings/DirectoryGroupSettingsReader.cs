using Ellavan.O365.Spa.AzureApi.GraphApi;
using Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings.Graph.Model;
using System;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings
{
	public partial class DirectoryGroupSettingsReader : DirectorySettingsReaderBase
	{
		/// <summary>
		/// Gets relative path for directory group settings
		/// </summary>
		protected static readonly String RelativePath = new GroupSettings().RelativePath;

		/// <summary>
		/// Gets MS Graph API Version to use
		/// </summary>
		protected override MsGraphApiVersion GetMsGraphApiVersion()
		{
			// Tenant-wide group settings are read from the v1.0 endpoint, unlike the Beta readers.
			return MsGraphApiVersion.Version1dot0;
		}

		/// <summary>
		/// Gets relative path to DirectoryGroup settings per MS Graph API documentation
		/// <see href="https://learn.microsoft.com/ru-ru/graph/api/group-list-settings?view=graph-rest-1.0" />
		/// </summary>
		protected override String GetRelativePath() => RelativePath;
	}
}
