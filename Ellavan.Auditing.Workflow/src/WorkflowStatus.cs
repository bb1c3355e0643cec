/*
 * Reads data collection results through a status reader: once at construction, to keep as the last
 * state, and again on each GetCurrentState call.
 */
using System.Diagnostics;
using Ellavan.AuditCoreHelpers.DataCollectionStatus;

namespace Ellavan.Auditing.Workflow
{
    public class WorkflowStatus
    {
        private readonly ISubsystemCollectionStatusReader statusReader;
        private DataCollectionResult lastState;

        public WorkflowStatus(ISubsystemCollectionStatusReader statusReader)
        {
            this.statusReader = statusReader;
            // When the read fails, only a trace warning is written and LastState keeps its
            // default.
            if (statusReader.TryReadDataCollectionResult(out DataCollectionResult result))
            {
                LastState = result;
            }
            else
            {
                Trace.TraceWarning(
                    "Unable to restore the last state of the Workflow, because the last launch was not successful.");
            }
        }

        public DataCollectionResult GetCurrentState()
        {
            // The read's success flag is ignored, so on a failed read the caller gets the out
            // value as the reader left it.
            statusReader.TryReadDataCollectionResult(out DataCollectionResult result);
            return result;
        }

        public DataCollectionResult LastState
        {
            get { return lastState; }
            private set { lastState = value; }
        }
    }
}
