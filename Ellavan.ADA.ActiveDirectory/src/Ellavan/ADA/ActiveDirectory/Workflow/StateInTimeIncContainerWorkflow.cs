/*
 * Container workflow for incremental state-in-time collection. It creates a component for a scope
 * item only when the product is not freeware, state-in-time is enabled with incremental updates,
 * and reporting is enabled. In every other case it returns null, which means no component. Stop
 * events and validation failures are not logged.
 */
using System;

using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.DirSyncMatcher.Workflow;
using Ellavan.Auditing.Workflow;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Constants;
// 011 has a StateInTimeSettings too; the container's audit system settings hold this one.
using StateInTimeSettings = Ellavan.AuditCoreHelpers.ConfigurationDataModel.StateInTimeSettings;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
	public class StateInTimeIncContainerWorkflow : AdContainerCommonWorkflow
	{
		#region Fields

		/// <summary>
		/// This is the container timeout passed to the base, reused as the timeout of each
		/// component.
		/// </summary>
		private readonly TimeSpan operationTimeout;

		#endregion

		#region Public methods

		public StateInTimeIncContainerWorkflow(Guid containerId, string subsystemName, TimeSpan timeout)
			: base(
				containerId,
				new Guid(SubsystemIDs.AD_Collector_Id),
				subsystemName,
				RepositoryHelper
					.ConstructStatusDirectoryPath(
						containerId,
						new Guid(Ellavan.Auditing.Constants.SubsystemIDs.AD_Collector_Id)),
				timeout)
		{
			this.operationTimeout = timeout;
		}
		#endregion

		#region AdContainerCommonWorkflow members

		protected override WorkflowComponent CreateWorkflowComponent(Ellavan.AuditCoreHelpers.ConfigurationDataModel.ScopeCommonSettings scopeItem)
		{
			// Freeware never gets incremental state-in-time components.
			if (IsFreeware)
				return null;

			StateInTimeSettings sitSettings =
				this.CommonContainerConfiguration.AuditSystemSettings.StateInTimeSettings;

			// All three conditions must hold: for example, incremental updates with reporting
			// disabled give null. The component is tagged with the state-in-time collector
			// subsystem id instead of the default one.
			if (sitSettings.Enabled)
				if (sitSettings.IncrementalUpdate &&
					this.CommonContainerConfiguration.ReportingSettings.Enabled)
					return
						WorkflowComponentsFactory.GetDefaultUpgradeValidationBasedComponent(
							scopeItem,
							CommonContainerConfiguration,
							operationTimeout,
							SubsystemIDs.ADCollectorSIT);

			return null;
		}
		#endregion



		protected override void LogStop()
		{
			//  ignore
		}

		protected override void LogError(Exception e, string scopeName)
		{
			// Validation failures are dropped silently; every other exception goes to the base
			// logging.
			if (e is Common.Validation.ValidationFailedException) return;
			base.LogError(e, scopeName);
		}
	}
}
