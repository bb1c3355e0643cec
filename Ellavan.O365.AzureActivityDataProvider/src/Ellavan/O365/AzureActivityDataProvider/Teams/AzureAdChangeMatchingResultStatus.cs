/*
 * Five status values for the result of matching an Azure AD change.
 */
namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
	public enum AzureAdChangeMatchingResultStatus
	{
		SaveToPocket,
		Report,
		Reported,
		Remove,
		SaveToPocketNoFilter
	}
}
