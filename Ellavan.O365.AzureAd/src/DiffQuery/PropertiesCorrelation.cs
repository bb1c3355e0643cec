/*
 * Maps an object type to the property names that hold its path and Exchange identity. The path
 * name is the same for every type, and the identity name is exchangeResourceId for administrative
 * units, groups and users, matched ordinally and ignoring case.
 */
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    public static class PropertiesCorrelation
    {
        public static string GetObjectPathPropertyName(string type) => "onPremisesDistinguishedName";

        public static string GetExchangeIdentityPropertyName(string type)
        {
            if (type.EqualsOrdinalIgnoreCase(MSGraphConst.AdministrativeUnitsUrl) ||
                type.EqualsOrdinalIgnoreCase(MSGraphConst.GroupsUrl) ||
                type.EqualsOrdinalIgnoreCase(MSGraphConst.UsersUrl))
                return "exchangeResourceId";

            return type.EqualsOrdinalIgnoreCase(AzureAdConst.ServicePrincipal) ? "onPremisesDistinguishedName" : "onPremisesObjectIdentifier";
        }
    }
}
