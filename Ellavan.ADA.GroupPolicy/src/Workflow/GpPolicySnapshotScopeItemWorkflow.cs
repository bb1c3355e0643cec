/*
 * Creates the policy snapshot executor for one scope item. The data collection type is fixed at
 * construction, and the base receives a service-records logger factory built from the
 * ServiceRecordsFileDirsync resource.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Resources;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;
using System;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    public class GpPolicySnapshotScopeItemWorkflow : GpCommonScopeItemExecutionManager
    {
        private readonly DataCollectionType dataCollection;

        public GpPolicySnapshotScopeItemWorkflow(Guid containerId, Guid scopeId, DataCollectionType dataCollectionType, string errorFileName)
            : base(containerId, scopeId, errorFileName, new ServiceRecordsLoggerFactory(UntranslatableRes.ServiceRecordsFileDirsync))
        {
            dataCollection = dataCollectionType;
        }

        protected override SynchronizedExecutor CreateExecutor()
        {
            ILogger memoryLogger = new MemoryLogger();
            // The executor's output goes both to an in-memory logger and to a silenced wrapper of
            // the event logger.
            ILogger logger = new CompositeLoger(memoryLogger, new SilencedLogger(EventLogger));
            return new GpPolicySnapshotWorkflowExecutor(Configuration, logger, dataCollection, errorFileName);
        }
    }
}
