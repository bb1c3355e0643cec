// Written from its callers (059, 126, 143, 147 and CommonImport/IncrementalImport here): the class
// was lost from this assembly.
using System.Collections.Generic;

namespace Ellavan.Common.SitLib.Upload.Importer
{
	/// <summary>
	/// What one import run does: the snapshots to import by item name, and the names of all items that
	/// still exist (an incremental import removes every item of the database not in this list).
	/// </summary>
	public class ImportTask<TSnapshot>
	{
		private readonly Dictionary<string, TSnapshot> importList = new Dictionary<string, TSnapshot>();
		private readonly List<string> existingItemList = new List<string>();
		private readonly Dictionary<string, string> databaseItemNameToItemName = new Dictionary<string, string>();

		public Dictionary<string, TSnapshot> ImportList
		{
			get { return importList; }
		}

		public List<string> ExistingItemList
		{
			get { return existingItemList; }
		}

		public Dictionary<string, string> DatabaseItemNameToItemName
		{
			get { return databaseItemNameToItemName; }
		}
	}
}
