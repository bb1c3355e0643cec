/*
 * Fails validation of a scope item when the changes service connector reports the item as a
 * duplicate, using the unable-to-process-changes message.
 */
using Ellavan.O365.Teams.Collector.AzureAD.Inegration;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Properties;

namespace Ellavan.O365.Teams.Collector
{
	public class ChangesItemValidator : ItemValidator, IItemValidator
	{
		public ChangesItemValidator(SingleItemCollectorContext context)
			: base(context, nameof(TeamsChangesServiceConnector))
		{
		}

		public void Validate()
		{
			OnValidate(connector, Resources.UnableToProcessChanges);
		}
	}
}
