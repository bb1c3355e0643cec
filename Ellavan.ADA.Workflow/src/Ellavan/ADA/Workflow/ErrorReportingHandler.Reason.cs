// Added: the other half of ErrorReportingHandler, lost from the tree (CheckErrors calls it): it
// reports why the item failed from the tracked records of its log.
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Workflow
{
    public partial class ErrorReportingHandler
    {
        private void CheckReasonOfFailing()
        {
            var records = ((ILoggerReader)_logger).GetRecords(f => IsTrackedModule(f.ProductModule)).ToList();
            if (records.Count == 0)
            {
                Trace.TraceError("{0} ({1}): the item failed; its log holds no record of the reason.", _itemName, _providerType);
                return;
            }
            foreach (ServiceRecord record in records)
                Trace.TraceError("{0} ({1}): {2} {3}", _itemName, _providerType, record.Status, record.Message);
        }
    }
}
