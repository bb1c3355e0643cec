using Ellavan.O365.Spa.AzureApi.GraphApi;
using Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings.Graph.Model;
using System;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings
{
	public partial class DirectoryObjectsSettingsBetaReader : DirectoryObjectSettingsReaderBase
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
			// Per-object settings are read from the Beta endpoint.
			return MsGraphApiVersion.VersionBeta;
		}

		/// <summary>
		/// Gets relative path for settings of the given directory object.
		/// </summary>
		protected override String GetRelativePath( String aadObjectId ) => string.Format( StringResources.ResolveString( 236891309 ), aadObjectId );
	}
}
