// Written from its callers (059, 126, 143, 147 and IncrementalImport here): the class was lost from
// this assembly.
namespace Ellavan.Common.SitLib.Upload.Importer
{
	/// <summary>
	/// Limits of an incremental import: the largest database id before a full reupload is forced, and
	/// how many hidden objects and segments may stay before they are cleaned.
	/// </summary>
	public class IncrementalImportConfiguration
	{
		public int MaxDatabaseIdValue { get; set; }

		public int HiddenSiteCollectionsCountDivisor { get; set; }

		public int HiddenObjectsMaxCount { get; set; }
	}
}
