/*
 * Imports one item's snapshot into a BulkDataManager, reporting problems through the given
 * handler.
 */
using Ellavan.Common.SitLib.Upload.DataBase;

namespace Ellavan.Common.SitLib.Upload.Importer
{
	public interface IItemSnapshotImport<TSnapshot>
	{
		void Import(string mpItemName, BulkDataManager bdm, TSnapshot ts, ImportErrorEventHandler oisie);
	}
}
