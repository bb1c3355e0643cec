/*
 * Fills a change's null or empty ItemName with the name from the dump's item settings, leaving an
 * existing name unchanged.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.O365.ExchangeAuditDataModel;
namespace Ellavan.O365.ExchangeOnline
{
    public class AuditDataDumpInfoUpdater : IAuditDataDumpInfoUpdater<Change>
    {
        public void Update(DumpInfo dumpInfo, Change auditData)
        {
            if (string.IsNullOrEmpty(auditData.ItemName))
            {
                auditData.ItemName = dumpInfo.ItemSettings.Name;
            }
        }
    }
}
