/*
 * Carries snapshot schema violations either for the whole snapshot (the parameterless constructor)
 * or for one site collection, identified by its URL and snapshot id.
 */
using System;

using Ellavan.Common.SitLib.Utils;
using Ellavan.Common.SitLib.Upload.DataBase;

namespace Ellavan.Common.SitLib.Upload.Importer.Common
{
	[Serializable]
	public class SnapshotSchemaViolationException : Exception
	{
		private readonly bool _isScLevel;
		private readonly string _scUrl;
		private readonly int? _scId;

		public SnapshotSchemaViolationException()
		{
			// In this form SiteCollectionUrl and SiteCollectionSnapshotId stay null.
			this._isScLevel = false;
		}

		public SnapshotSchemaViolationException(string scUrl, int scId)
		{
			this._isScLevel = true;
			this._scUrl = scUrl;
			this._scId = scId;
		}

		public bool IsScLevel
		{
			get { return this._isScLevel; }
		}

		public string SiteCollectionUrl
		{
			get { return this._scUrl; }
		}

		public int? SiteCollectionSnapshotId
		{
			get { return this._scId; }
		}
	}
}
