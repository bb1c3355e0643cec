/*
 * Supplies an application's unique URI, display name and GetSignOnOrl value, with its delegated
 * and application permissions as string pairs.
 */
using System.Collections.Generic;

namespace Ellavan.Common.AzureApi.GraphApi
{
    public interface IAzureApplicationCreationSource
    {
        string GetUniqueUri();
        string GetDisplayName();
        string GetSignOnOrl();

        List<KeyValuePair<string,string>> GetRequiredDelegatedPermissions();
        List<KeyValuePair<string,string>> GetRequiredApplicationPermissions();
    }
}
