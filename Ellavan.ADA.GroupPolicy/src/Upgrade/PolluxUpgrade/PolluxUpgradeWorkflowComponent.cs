/*
 * A workflow step that first runs the Pollux upgrade for one scope and then hands control to the
 * next workflow component. A failed upgrade is traced and rethrown wrapped with the scope name, so
 * the next component does not run. If the creator yields no component, the step reports Completed
 * with an empty description.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.Workflow;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.GroupPolicy.Upgrade.PolluxUpgrade
{
	public class PolluxUpgradeWorkflowComponent : WorkflowComponent
	{
		private readonly IWorkflowComponentCreator componentCreator;
		private readonly ScopeCommonSettings itemSettings;
		private readonly CommonContainerConfiguration configuration;
        private readonly AuditSystemCommonSettings commonSettings;

        public PolluxUpgradeWorkflowComponent(IWorkflowComponentCreator componentCreator,
			ScopeCommonSettings itemSettings, CommonContainerConfiguration configuration)
		{
			this.componentCreator = componentCreator;
			this.itemSettings = itemSettings;
			this.configuration = configuration;
		}

		public override WorkflowComponentExecutionResult Run(ICancellationToken cancellationToken)
		{
            try
            {
                // The factory wraps the upgrader in a lock named after the scope, so upgrades of
                // the same scope do not run at once.
                var upgraderFactory = new PolluxUpgraderFactory(itemSettings, configuration, cancellationToken);
                var upgrader = upgraderFactory.CreateUpgrader();
                upgrader.Upgrade();
            }
            catch(Exception e)
            {
                string error = string.Format(Properties.Resources.UpgrageScopeError, itemSettings.Name, e);
                Trace.TraceError(error);
                // The inner exception is kept, so the original stack and type stay available to
                // callers.
                throw new Exception("Group Policy file cache upgrade for " + itemSettings.Name + " failed with error: " + e.Message, e);
            }

			// The next component runs with the same cancellation token as the upgrade.
			var executeWorkflowComponent = componentCreator.Create();
			return executeWorkflowComponent != null ? executeWorkflowComponent.Run(cancellationToken) :
				new WorkflowComponentExecutionResult {Description = string.Empty, Status = WorkflowComponentStatus.Completed};

		}
	}
}
