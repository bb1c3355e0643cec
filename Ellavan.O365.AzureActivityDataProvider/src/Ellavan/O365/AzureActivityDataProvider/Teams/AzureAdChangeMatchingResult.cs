/*
 * Holds one Azure AD change paired with the status that matching assigned to it, as a plain
 * mutable pair with no validation.
 */
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public class AzureAdChangeMatchingResult
    {
        private AzureAdChange change;
        /// <summary>
        /// Keeps the enum's zero value until Status is set.
        /// </summary>
        private AzureAdChangeMatchingResultStatus status;

        public AzureAdChange Change
        {
            get
            {
                return change;
            }

            set
            {
                change = value;
            }
        }

        public AzureAdChangeMatchingResultStatus Status
        {
            get
            {
                return status;
            }

            set
            {
                status = value;
            }
        }
    }
}
