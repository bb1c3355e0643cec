/*
 * Binds the shared ItemValidator to AzureAdService.TeamsSit. Validate runs OnValidate with the
 * connector and the UnableToCollectSit message.
 */
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Properties;

namespace Ellavan.O365.Teams.Collector
{
    public class SitItemValidator : ItemValidator, IItemValidator
    {
        public SitItemValidator(SingleItemCollectorContext context)
            : base(context, AzureAD.Inegration.AzureAdService.TeamsSit)
        {
        }

        public void Validate()
        {
            OnValidate(connector, Resources.UnableToCollectSit);
        }
    }
}
