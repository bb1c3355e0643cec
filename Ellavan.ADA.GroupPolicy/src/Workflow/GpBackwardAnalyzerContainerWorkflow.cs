/*
 * Runs the backward Group Policy analysis for one container. The base container workflow gets the
 * container id, the query service product id and a status directory path built from those two ids.
 * For each scope item, the factory supplies an upgrade-validation based component using the same
 * timeout.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.GroupPolicy;
using Ellavan.ADA.GroupPolicy.Configuration;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.Common;
using System;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
	public class GpBackwardAnalyzerContainerWorkflow : AdContainerCommonWorkflow
	{
		private readonly TimeSpan _timeout;

		public GpBackwardAnalyzerContainerWorkflow(Guid containerId, string subsystemName, TimeSpan timeout)
			: base(containerId, ADQueryServiceProductInfo.ProductId, subsystemName, Common.Repository.RepositoryHelper.ConstructStatusDirectoryPath(containerId, ADQueryServiceProductInfo.ProductId), timeout)
		{
			_timeout = timeout;
		}

		protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
		{
			return GpWorkflowComponentsFactory.GetDefaultUpgradeValidationBasedComponent(scopeItem, CommonContainerConfiguration, _timeout);
		}

		protected override void LogStop()
		{
		}

		protected override void LogError(Exception e, string scopeName)
		{
			// Validation failures return here without a log entry, and every other exception goes
			// on to the base logging.
			if (e is Common.Validation.ValidationFailedException)
				return;

			base.LogError(e, scopeName);
		}
	}
}
