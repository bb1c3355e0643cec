/*
 * Serializes Group Policy summary workflow runs for one scope through the base synchronized
 * executor. Each workflow is built by GroupPolicyWorkflowManager, and an entry timeout becomes a
 * TimeoutException carrying the STR_GroupPolicyIsAlreadyStarted text.
 */
using Ellavan.ADA.Common.Properties;
using Ellavan.ADA.Common.Resources;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using System;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    internal class GroupPolicySynchronizedExecutor : SynchronizedWorkflowExecutor
    {

        private readonly ILogger _logger;
        private readonly GroupPolicySettings _settings;
        private readonly string _scripterLogFile;
        private readonly bool _incrementalUpdate;
        public GroupPolicySynchronizedExecutor(Guid scopeId, GroupPolicySettings settings, ILogger logger, string scripterLogFile, bool incrementalUpdate)
            : base(scopeId, Resources.STR_GroupPolicyDomain)
        {
            _settings = settings;
            _logger = logger;
            _scripterLogFile = scripterLogFile;
            _incrementalUpdate = incrementalUpdate;
        }
        /// <summary>
        /// A new manager and summary workflow are built on every call from the stored settings, log
        /// file and incremental flag.
        /// </summary>
        protected override IWorkflow CreateWorkflow()
        {
            var manager = new GroupPolicyWorkflowManager(_settings, _logger, _scripterLogFile, _incrementalUpdate);

            return manager.CreateSummaryWorkflow();
        }

        /// <summary>
        /// A timeout from the base is traced and replaced with a new TimeoutException carrying the
        /// resource text. The original exception is not attached, and other exceptions pass through
        /// unchanged.
        /// </summary>
        protected override void EnterCore(TimeSpan timeout)
        {
            try
            {
                base.EnterCore(timeout);
            }
            catch (TimeoutException)
            {
                System.Diagnostics.Trace.TraceError(Resources.STR_GroupPolicyIsAlreadyStarted);
                throw new TimeoutException(Resources.STR_GroupPolicyIsAlreadyStarted);
            }
        }
    }
}
