/*
 * Base for validators that open a service connector for one scope item under a given service name.
 * A validator fails the run when that connector reports the item as a duplicate. Subclasses call
 * OnValidate with their own message. Disposing the validator disposes the connector it created.
 */
using System;
using Ellavan.O365.Teams.Collector.AzureAD.Inegration;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Common.Properties;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.Collector
{
	public abstract class ItemValidator : IDisposable
	{
		protected readonly ServiceConnectorBase connector;
		protected readonly IHealthLog healthLog;

		public ItemValidator(SingleItemCollectorContext context, string serviceName)
		{
			healthLog = context.HealthLog;
			connector = new ServiceConnectorBase(context.MonitoringPlanId, context.ScopeItem.ItemId, serviceName, context.CancellationToken);
		}

		public void Dispose()
		{
			connector.Dispose();
		}

		protected void OnValidate(ServiceConnectorBase connector, string error)
		{
			// On a duplicate, the item goes into AzureADCollectorMessage, that text is inserted
			// into the caller's message, and the result is logged. The exception then thrown is
			// flagged as already reported.
			if (connector.CheckItemDuplicate(out var duplicateItem))
			{
				healthLog.WriteEvent(Events.CommonErrorEvent(error
					.AsFormat(Resources.AzureADCollectorMessage
					.AsFormat(duplicateItem))));

				throw new HandledTeamsCollectorException(true);
			}
		}
	}
}
