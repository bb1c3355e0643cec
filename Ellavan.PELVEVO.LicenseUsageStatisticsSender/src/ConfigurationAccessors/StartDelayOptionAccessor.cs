/*
 * Reads the start-delay option as a string. A missing value means enabled, while a present value
 * counts as enabled only when bool.TryParse reads it as true, such as "True"; "yes" or an empty
 * value gives false.
 */
#nullable enable

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.ConfigurationAccessors
{
    static class StartDelayOptionAccessor
    {
        public static bool IsEnabled( IConfigurationAccessor startDelayOptionAccessor )
        {
            if( !startDelayOptionAccessor.TryGetValue( ResourceStringDecoder.LookupString( 1677147907 ), out string? isStartDelayEnabledOption ) )
            {
                return true;
            }

            return bool.TryParse( isStartDelayEnabledOption, out bool isStartDelayEnabled ) ? isStartDelayEnabled : false;
        }
    }
}
