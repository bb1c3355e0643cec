/*
 * Import contract: one Import call plus an event for import errors.
 */
using Ellavan.Common.SitLib.Upload.DataBase;

namespace Ellavan.Common.SitLib.Upload.Importer
{
    public interface IImport
    {
        void Import();
        event ImportErrorEventHandler ImportErrorEvent;
    }
}
