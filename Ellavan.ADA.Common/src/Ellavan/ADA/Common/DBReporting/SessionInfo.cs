/*
 * Pairs a scope's common settings with the path of its snapshot; both are fixed at construction
 * and exposed read-only.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Common.DBReporting
{
	public class SessionInfo
	{
		private readonly ScopeCommonSettings _scopeSettings;
		private readonly string _snapshotPath;

		public SessionInfo(ScopeCommonSettings settings, string path)
		{
			this._scopeSettings = settings;
			this._snapshotPath = path;
			return;
		}

		public ScopeCommonSettings ScopeSettings
		{
			get
			{
				return this._scopeSettings;
			}
		}

		public string Snapshot
		{
			get
			{
				return this._snapshotPath;
			}
		}
	}
}
