/*
 * Imports one snapshot for a named item through a BulkDataManager, reporting errors through a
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
