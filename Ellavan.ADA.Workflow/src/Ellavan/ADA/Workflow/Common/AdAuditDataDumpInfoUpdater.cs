/*
 * Fills in a missing item name on the audit data from the dump's item settings. A name that is
 * already present is kept.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.Workflow.Common
{
    public class AdAuditDataDumpInfoUpdater : IAuditDataDumpInfoUpdater<ADChangeElem>
    {
        public void Update( DumpInfo dumpInfo, ADChangeElem auditData )
        {
            if ( string.IsNullOrEmpty( auditData.ItemName ) )
                auditData.ItemName = dumpInfo.ItemSettings.Name;
        }
    }
}
