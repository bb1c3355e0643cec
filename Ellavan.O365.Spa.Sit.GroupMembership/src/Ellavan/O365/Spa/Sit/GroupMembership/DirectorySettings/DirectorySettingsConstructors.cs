// The other halves of the partial directory-settings readers: their constructors, which the readers'
// callers (DirectorySettingsNormalizedReader, 126) use and which are missing from the tree. Each hands
// its arguments to its base, as the non-partial readers beside them do.
using System;
using Common.Logging;
using Ellavan.O365.Spa.AzureApi;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings
{
	public partial class DirectoryGroupSettingsReader
	{
		public DirectoryGroupSettingsReader( ICloudConnection conn, String msGraphUrl, ILog trace ) : base( conn, msGraphUrl, trace )
		{
		}
	}

	public partial class DirectorySettingsBetaReader
	{
		public DirectorySettingsBetaReader( ICloudConnection conn, String msGraphUrl, ILog trace ) : base( conn, msGraphUrl, trace )
		{
		}
	}

	public partial class DirectoryObjectsSettingsBetaReader
	{
		public DirectoryObjectsSettingsBetaReader( ICloudConnection conn, String msGraphUrl, ILog trace ) : base( conn, msGraphUrl, trace )
		{
		}
	}

	public partial class DirectorySettingsNormalizedReader
	{
		private sealed partial class ReadAsyncResult
		{
			/// <summary>
			/// Tenant-wide settings: no object id (see CreateEnum).
			/// </summary>
			public ReadAsyncResult( DirectorySettingsNormalizedReader enclosingReader, String settingsTemplateName, AsyncCallback cb, Object state )
				: this( enclosingReader, null, settingsTemplateName, cb, state )
			{
			}
		}
	}
}
