/*
 * Builds the Group Policy change handler chain: a SafeCompositeChangeHandler wrapping a single
 * ErrorReportingHandler. That handler is named after the scope and uses the supplied logger and
 * subtask status loader.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;
using System.Collections.Generic;
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
	internal class GpSummaryConveyorFactory
	{
		public GpSummaryConveyorFactory(GroupPolicySettings settings, ISubtasksStatusLoader statusLoader, ILogger logger)
		{
			this.settings = settings;
			this.statusLoader = statusLoader;
			this.logger = logger;
		}

		/// <summary>
		/// Every call builds new handler instances; none are cached between calls.
		/// </summary>
		public IChangeHandler GetConveyor()
		{
			return CreatePolicyConveyor();
		}

		private IChangeHandler CreatePolicyConveyor()
		{
			IEnumerable<IChangeHandler> dataConsumers = new List<IChangeHandler>
			{
				new ErrorReportingHandler(settings.ScopeSettings.Name, ChangeProviderType.GroupPolicy, logger, statusLoader)
			};
			// The final null argument is passed to the composite along with the GroupPolicy
			// provider type and the logger.
			return new SafeCompositeChangeHandler(dataConsumers, ChangeProviderType.GroupPolicy, logger, null);
		}

		private readonly GroupPolicySettings settings;
		private readonly ISubtasksStatusLoader statusLoader;
		private readonly ILogger logger;
	}
}
