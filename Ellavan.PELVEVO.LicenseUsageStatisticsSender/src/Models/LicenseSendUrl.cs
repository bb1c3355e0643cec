/*
 * Supplies the service URL from a looked-up string. The host form parses that URL with Uri and
 * joins its scheme, a second looked-up separator string and its host name.
 */
using System;

#nullable enable

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models
{
    static class LicenseSendUrl
    {
        public static string Url
        {
            get
            {
                return ResourceStringDecoder.LookupString( 1677148012 );
            }
        }

        public static string Host
        {
            get
            {
                // new Uri throws UriFormatException when the looked-up text is not an absolute
                // URI, so Host can throw where Url does not.
                Uri serviceUri = new Uri( ResourceStringDecoder.LookupString( 1677148012 ) );
                return serviceUri.Scheme + ResourceStringDecoder.LookupString( 1677148087 ) + serviceUri.Host;
            }
        }
    }
}
