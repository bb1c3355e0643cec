/*
 * Implements IConfigurationAccessor over the registry through Wow64RegistryAccessor, with every
 * read, write and delete aimed at the one key path given by a looked-up string. SetValue and
 * DeleteValue return nothing, so callers get no sign of whether the underlying Try calls
 * succeeded.
 */
#nullable enable

using EllaVan.CommonHelper;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.ConfigurationAccessors
{
    sealed class RegistryConfigurationAccessor : IConfigurationAccessor
    {
        public bool TryGetValue<T>( string parameterName, out T parameterValue ) =>
            Wow64RegistryAccessor.TryGetValue( ResourceStringDecoder.LookupString( 1677147930 ), parameterName, out parameterValue );

        public void SetValue<T>( string parameterName, T parameterValue ) =>
            Wow64RegistryAccessor.TrySetValue( ResourceStringDecoder.LookupString( 1677147930 ), parameterName, parameterValue );

        public void DeleteValue( string parameterName ) =>
            Wow64RegistryAccessor.TryDeleteValue( ResourceStringDecoder.LookupString( 1677147930 ), parameterName );
    }
}
