using Common.Logging;
using Ellavan.Common.DcLib.Utils;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.AzureApi.GraphApi;
using Ellavan.O365.Spa.AzureApi.GraphApi.Helpers;
using Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings.Graph.Model;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings
{
	/// <summary>
	/// Reads Settings of Directory Object, represented in MS Graph API response
	/// </summary>
	public abstract class DirectoryObjectSettingsReaderBase
	{
		protected IGraphApiConnection graphConnection;

		protected ILog trace;

		protected GraphObjectsHelper graphObjectsHelper;

		/// <summary>
		/// Gets relative path for settings of the given directory object
		/// </summary>
		protected abstract String GetRelativePath( String objectId );

		/// <summary>
		/// Gets MS Graph API Version
		/// </summary>
		protected abstract MsGraphApiVersion GetMsGraphApiVersion();

		/// <summary>
		/// Creates new instance of <see cref="DirectoryObjectSettingsReaderBase" />
		/// </summary>
		/// <param name="conn">Cloud connection</param>
		/// <param name="msGraphUrl">GraphApi endpoint url</param>
		public DirectoryObjectSettingsReaderBase( ICloudConnection conn, String msGraphUrl, ILog trace )
		{
			// GetMsGraphApiVersion is a virtual call made from the base constructor, so overrides
			// must not depend on derived-class fields.
			graphConnection = new MsGraphApiConnection( conn, msGraphUrl ) { GraphApiVersion = GetMsGraphApiVersion() };
			this.trace = trace;
			graphObjectsHelper = new GraphObjectsHelper( trace );
		}

		/// <summary>
		/// Initiates async call querying Settings of Directory Object
		/// </summary>
		/// <param name="cb">Callback to invoke upon async call completion</param>
		/// <param name="state">Context object to pass to a callback</param>
		public IAsyncResult BeginListSettings( String objectId, AsyncCallback cb, Object state )
		{
			// All result pages are fetched before the callback fires; the path depends on the
			// object id.
			return graphObjectsHelper.BeginGetAllPages<Graph.Model.DirectorySettings>( graphConnection, GetRelativePath( objectId ), cb, state );
		}

		/// <summary>
		/// Completes async call querying Settings of Directory Object
		/// </summary>
		public ICollection<Graph.Model.DirectorySettings> EndListSettings( IAsyncResult iar )
		{
			// Must receive the IAsyncResult returned by BeginListSettings on this same reader.
			return GraphObjectsHelper.EndGetAllPages<Graph.Model.DirectorySettings>( graphConnection, iar );
		}

		/// <summary>
		/// Aborts async task
		/// </summary>
		public void Abort( IAsyncResult iar )
		{
			// Abort goes through the same connection the request was started on.
			GraphObjectsHelper.Abort( graphConnection, iar );
		}
	}
}
