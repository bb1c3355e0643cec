/*
 * Adds a Validate flag to the common command fields; the flag defaults to false.
 */
namespace Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport
{
    public class ProcessStartCommand : CommonCommand
    {
        private bool validate;

        public bool Validate
        {
            get { return validate; }
            set { validate = value; }
        }
    }
}
