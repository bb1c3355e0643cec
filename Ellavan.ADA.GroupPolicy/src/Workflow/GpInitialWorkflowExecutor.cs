/*
 * Runs the initial Group Policy workflow for one scope item. CreateWorkflow builds that workflow
 * through GroupPolicyWorkflowManager from the stored settings, logger and error file name.
 * EnterCore puts the scope id into the message of any timeout raised while entering.
 */
using Ellavan.ADA.Common.Resources;
using System;
using System.Diagnostics;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Settings;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    internal class GpInitialWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        private ILogger logger;
        private GroupPolicySettings policySettings;
        private string _errorFileName;

        public GpInitialWorkflowExecutor(Guid id, GroupPolicySettings policySettings, ILogger logger, string errorFileName)
            : base(id, UntranslatableRes.GpInitialWorkflow)
        {
            this.policySettings = policySettings;
            this.logger = logger;
            _errorFileName = errorFileName;
        }

        protected override IWorkflow CreateWorkflow()
        {
            var manager = new GroupPolicyWorkflowManager(policySettings, logger, _errorFileName);

            IWorkflow workflow = manager.CreateInitialWorkflow();

            return workflow;
        }

        protected override void EnterCore(TimeSpan timeout)
        {
            try
            {
                base.EnterCore(timeout);
            }
            catch (TimeoutException)
            {
                string msg = string.Format("Scope item {0} collection cancelled by time limit", Id);
                Trace.TraceError(msg);
                // The new exception keeps only the message and does not attach the caught one as
                // its inner exception; the same text also goes to the trace as an error.
                throw new TimeoutException(msg);
            }
        }

    }
}
