/*
 * Specializes the common incremental state switcher by naming the two scopes used for content
 * shared with external users: one for normal runs and one marked as interrupted. The limits pass
 * straight to the base.
 */
using Ellavan.SharePoint.Audit.Services.Interfaces.DataProtection;
using Ellavan.Spa.Core.Audit.Services.Interfaces.DataProtection;
using Ellavan.Spa.Sit.Collect;
using Ellavan.Common.SitLib.Upload.Importer.Common;
using Ellavan.Common.SitLib.Upload.Importer.Farm;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Spa.Sit.Upload.Importer.Farm
{
    class IncrementalImportStateSwitcher:Ellavan.Common.SitLib.Upload.Importer.Farm.IncrementalImportStateSwitcher
    {

        public IncrementalImportStateSwitcher(string uploadShortcut, int hiddenSiteCollectionsCountDivisor, int hiddenObjectsMaxCount, ITraceLogger trace) : base(uploadShortcut, hiddenSiteCollectionsCountDivisor, hiddenObjectsMaxCount, trace) {
            // Both names are assigned after the base constructor returns, so the base constructor
            // itself does not see them.
            this.SharedScopeName = "SharedWithExternalUsers";
            this.SharedScopeInterruptedName = "SharedWithExternalUsers (Interrupted)";
        }
    }
}
