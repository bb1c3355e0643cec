/*
 * Returns a lasting instance identifier. It reads the value stored under a looked-up key through
 * the given accessor. When that value is missing or empty, it creates a new GUID string and writes
 * it back, so later calls get the same value as long as the store keeps it.
 */
using System;
using System.Security.Permissions;

#nullable enable

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.ConfigurationAccessors
{
    static class InstanceIdAccessor
    {
        public static string CheckInstanceIdentifier( IConfigurationAccessor instanceIdAccessor )
        {
            if( instanceIdAccessor.TryGetValue( ResourceStringDecoder.LookupString( 1677147966 ), out string? instanceIdentifier ) && !String.IsNullOrEmpty( instanceIdentifier ) )
            {
                return instanceIdentifier;
            }

            instanceIdentifier = Guid.NewGuid().ToString();
            instanceIdAccessor.SetValue( ResourceStringDecoder.LookupString( 1677147966 ), instanceIdentifier );

            return instanceIdentifier;
        }
    }
}
