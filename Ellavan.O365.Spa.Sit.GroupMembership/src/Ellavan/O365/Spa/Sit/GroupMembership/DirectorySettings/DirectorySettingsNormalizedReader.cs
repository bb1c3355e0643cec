using Common.Logging;
using Ellavan.Common.DcLib.Utils;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings;
using Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings.Graph.Model;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings
{
	/// <summary>
	/// Reads Directory Settings merging values with values from directory settings templates.
	/// </summary>
	public partial class DirectorySettingsNormalizedReader : AsyncObjectBase<ICollection<SettingValue>>
	{
		private sealed partial class ReadAsyncResult : AsyncYieldResult<ICollection<SettingValue>>
		{
			#region ENCLOSING OBJECT

			/// <summary>
			/// Gets reference to the enclosing object
			/// </summary>
			private DirectorySettingsNormalizedReader This { get; }

			#endregion ENCLOSING OBJECT

			#region PARAMETERS

			private String ObjectId { get; }

			private String SettingsTemplateName { get; }

			#endregion PARAMETERS

			#region CONSTRUCTION

			/// <summary>
			/// Creates new instance of <see cref="ReadAsyncResult" />
			/// </summary>
			/// <param name="enclosingReader">Enclosing reader creating instance of this object</param>
			/// <param name="objectId"></param>
			/// <param name="settingsTemplateName"></param>
			/// <param name="cb">Callback to invoke to pass back control to enclosing object on this object completion</param>
			/// <param name="state">Context object to pass to callback</param>
			public ReadAsyncResult( DirectorySettingsNormalizedReader enclosingReader, String objectId, String settingsTemplateName, AsyncCallback cb, Object state ) : base( cb, state )
			{
				This = enclosingReader;
				ObjectId = objectId;
				SettingsTemplateName = settingsTemplateName;
				Init();
			}

			#endregion CONSTRUCTION

			#region ASYNC OPERATION

			IEnumerable<Object> ReadTemplates()
			{
				if ( !This.m_bTemplatesLoaded )
				{
					// Templates load only once per reader; later reads reuse the cached
					// dictionary.
					var iar = This.m_spt.BeginRead( OnAsyncEnd, null );
					if ( WaitRequired( This.m_spt.Abort, iar ) )
						yield return null;
					var arrTemplates = This.m_spt.EndRead( iar );

					// index templates
					var dicTemplates = new Dictionary<String, DirectorySettingsTemplate>( StringComparer.OrdinalIgnoreCase );
					// Display names are matched case-insensitively; a later template with the same
					// name replaces an earlier one.
					foreach ( var stg in arrTemplates )
					{
						dicTemplates[ stg.DisplayName ] = stg;
					}
					// The flag is set only after the dictionary is stored, so a failed read leaves
					// templates unloaded and retried next time.
					This.m_dicSettingsTemplates = dicTemplates;
					This.m_bTemplatesLoaded = true;
				}
			}

			protected override IEnumerable<Object> CreateEnum()
			{
				ICollection<Graph.Model.DirectorySettings> arrSettings;
				// A null object id selects the tenant-wide settings; otherwise the settings of
				// that object are listed.
				if ( ObjectId == null )
				{
					// load directory settings
					var iar = This.m_dsr.BeginRead( OnAsyncEnd, null );
					if ( WaitRequired( This.m_dsr.Abort, iar ) )
						yield return null;
					arrSettings = This.m_dsr.EndRead( iar );
				}
				else
				{
					// load settings of the given directory object
					var iar = This.m_gsr.BeginListSettings( ObjectId, OnAsyncEnd, null );
					if ( WaitRequired( This.m_gsr.Abort, iar ) )
						yield return null;
					arrSettings = This.m_gsr.EndListSettings( iar );
				}

				// read templates
				// internal iterator is used here
				var ienumReadTemplates = ReadTemplates().GetEnumerator();
				try
				{
					while ( ienumReadTemplates.MoveNext() )
						yield return ienumReadTemplates.Current;
				}
				finally
				{
					// Disposing runs the inner iterator's cleanup even if this enumeration is
					// abandoned mid-wait.
					ienumReadTemplates.Dispose();
				}


				// select directory settings with given name from all settings returned
				Graph.Model.DirectorySettings ds = new Graph.Model.DirectorySettings();
				foreach ( var dirSett in arrSettings )
				{
					// No break: when several settings match the name, the last one wins.
					if ( StringComparer.OrdinalIgnoreCase.Equals( dirSett.DisplayName, SettingsTemplateName ) )
						ds = dirSett;
				}


				// copy setting values
				var arrValues = new List<SettingValue>();
				if ( ds.Values != null )
					arrValues.AddRange( ds.Values );


				// check for missing template values
				bool bFoundDefined;
				// An unknown template name fails the operation even if settings with that name
				// exist.
				if ( !This.m_dicSettingsTemplates.TryGetValue( SettingsTemplateName, out var st ) )
					throw new ArgumentOutOfRangeException( "settings template name", SettingsTemplateName, null );
				var arrTempMissedValues = new List<SettingValue>();
				// Only template names absent from the defined values get a default; for example,
				// defined {A} against template {A, B} yields A as defined plus B's default.
				foreach ( var currTemplVal in st.Values ) // for each setting template value
				{
					bFoundDefined = false;
					foreach ( var currTemplDefVal in arrValues ) // for each defined value
					{
						// The inner loop only checks defined values, so two template entries with
						// one name can both be added.
						if ( StringComparer.OrdinalIgnoreCase.Equals( currTemplVal.Name, currTemplDefVal.Name ) ) // try find value among defined ones
						{
							bFoundDefined = true;
							break;
						}
					}
					if ( !bFoundDefined )  // template values may be absent among settings of directory group, get from templates in such case
					{
						arrTempMissedValues.Add( new SettingValue( currTemplVal.Name, currTemplVal.DefaultValue ) );
					}
				}
				// Defaults are appended after the defined values, keeping defined values first in
				// the result.
				if ( arrTempMissedValues.Count != 0 )
					arrValues.AddRange( arrTempMissedValues );


				// Result must be set before OnComplete so EndRead returns it.
				Result = arrValues;
				OnComplete();
				yield return null;
			}
			#endregion ASYNC OPERATION
		}
		#region CONSTRUCTION

		/// <summary>
		/// Creates new instance of <see cref="DirectorySettingsNormalizedReader" />
		/// </summary>
		/// <param name="conn"><see cref="ICloudConnection" /> connection to MS Graph API</param>
		/// <param name="msGraphUrl">MS Graph API endpoint URL</param>
		public DirectorySettingsNormalizedReader( ICloudConnection conn, String msGraphUrl, ILog trace )
		{
			// The tenant-wide reader is a DirectoryGroupSettingsReader, so tenant settings come
			// from the v1.0 endpoint.
			m_dsr = new DirectoryGroupSettingsReader( conn, msGraphUrl, trace );
			m_gsr = new GroupSettingsReader( conn, msGraphUrl, trace );
			m_spt = new GroupSettingsTemplateReader( conn, msGraphUrl, trace );
		}

		#endregion CONSTRUCTION

		#region FIELDS

		private readonly DirectoryGroupSettingsReader m_dsr;

		private readonly GroupSettingsReader m_gsr;

		private readonly GroupSettingsTemplateReader m_spt;

		/// <summary>
		/// Not synchronized; concurrent reads on one reader may each load the templates.
		/// </summary>
		private Boolean m_bTemplatesLoaded = false;

		private Dictionary<String, DirectorySettingsTemplate> m_dicSettingsTemplates = new Dictionary<String, DirectorySettingsTemplate>( StringComparer.OrdinalIgnoreCase );

		#endregion FIELDS

		#region ASYNC OPERATION

		/// <summary>
		/// Initiates async object reading MS Graph API directory settings
		/// </summary>
		/// <param name="settingsTemplateName">Name of setting template which directory settings must be merged with</param>
		/// <param name="cb">Callback to invoke upon async object completion</param>
		/// <param name="state">Context object to pass to callback</param>
		public IAsyncResult BeginRead( String settingsTemplateName, AsyncCallback cb, Object state ) => new ReadAsyncResult( this, settingsTemplateName, cb, state );

		/// <summary>
		/// This overload reads settings of one directory object; the other passes no id and reads
		/// tenant-wide settings.
		/// </summary>
		public IAsyncResult BeginRead( String objectId, String settingsTemplateName, AsyncCallback cb, Object state ) => new ReadAsyncResult( this, objectId, settingsTemplateName, cb, state );

		/// <summary>
		/// Completes async object reading MS Graph API directory settings
		/// </summary>
		/// <param name="iar">Async object</param>
		/// <returns>Directory settings</returns>
		public ICollection<SettingValue> EndRead( IAsyncResult iar ) => AsyncResultBase<ICollection<SettingValue>>.End<ReadAsyncResult>( iar );

		/// <summary>
		/// Aborts async object reading MS Graph API directory settings
		/// </summary>
		/// <param name="iar">Async object</param>
		public void Abort( IAsyncResult iar ) => AsyncResultBase.Abort<ReadAsyncResult>( iar );

		#endregion ASYNC OPERATION
	}
}
