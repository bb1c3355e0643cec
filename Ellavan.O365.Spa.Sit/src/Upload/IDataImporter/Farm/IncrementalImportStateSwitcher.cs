/*
 * Reuses the shared incremental import state switcher, except that both shared scope names are
 * overwritten with empty strings after the base constructor has run.
 */
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.O365.Spa.Sit.Upload.Importer.Farm
{
    internal class IncrementalImportStateSwitcher : Ellavan.Common.SitLib.Upload.Importer.Farm.IncrementalImportStateSwitcher
    {
        public IncrementalImportStateSwitcher(string dataFolder, int originalSessionId, int currentSessionId, ITraceLogger logger) : base(dataFolder, originalSessionId, currentSessionId, logger)
        {
            SharedScopeName = "";
            SharedScopeInterruptedName = "";
        }
    }
}
