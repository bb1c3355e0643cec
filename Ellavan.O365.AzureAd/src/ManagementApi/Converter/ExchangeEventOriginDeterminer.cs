/*
 * Classifies an Exchange event as Nomba when its mailbox id is non-default, otherwise as
 * ExchangeOnline.
 */
namespace Ellavan.O365.AzureAd.ManagementApi.Converter
{
    public class ExchangeEventOriginDeterminer
    {
        public ExchangeEventOrigin DetermineExchangeEventTypeOrigin(MaapiExchangeEvent _event)
        {
            if (_event.Mailbox.Id != default)
                return ExchangeEventOrigin.Nomba;
            return ExchangeEventOrigin.ExchangeOnline;
        }
    }
}
