/*
 * Exposes principal name and type conversion in this namespace by forwarding each call unchanged
 * to the matching static method of TenantObjectsConverter.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.O365.Spa.Sit.Upload.Importer.Farm
{
    internal static class PrincipalObjectConverter
    {
        public static string ConvertPrincipalObjectName(Principal principalRef)
        {
            return TenantObjectsConverter.ConvertPrincipalObjectName(principalRef);
        }

        public static string ConvertPrincipalObjectType(Principal principalRef)
        {
            return TenantObjectsConverter.ConvertPrincipalObjectType(principalRef);
        }
    }
}
