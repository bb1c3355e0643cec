/*
 * Maps three fixed provider GUIDs to their change provider types, and filters service records by
 * their Source name. A record passes when its Source matches, ignoring case, either the filter's
 * provider or ActiveDirectory. ActiveDirectory records therefore pass every such filter.
 */
using System;
using System.Collections.Generic;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Snapshot;

internal sealed class ProviderTypeLookup
{
    /// <summary>
    /// Built once, when the type is first used; each key comes from a resource string.
    /// </summary>
    public static Dictionary<Guid, ChangeProviderType> ProviderTypesByGuid = new Dictionary<Guid, ChangeProviderType>()
    { {new Guid(ResourceStrings.GetString(-1403056133)), ChangeProviderType.ActiveDirectory},
      {new Guid(ResourceStrings.GetString(-1403056210)), ChangeProviderType.ExchangeServers},
      {new Guid(ResourceStrings.GetString(-1403056315)), ChangeProviderType.GroupPolicy}};

}

internal sealed class ProviderSourceFilter : IFilter<Ellavan.Auditing.Services.EllavanLogging.ServiceRecord>
{
    ChangeProviderType Provider;
    Ellavan.Auditing.Services.EllavanLogging.Status Status; 

    public ProviderSourceFilter(ChangeProviderType Provider)
    {
        this.Provider = Provider;
    }

    public bool Filter(Ellavan.Auditing.Services.EllavanLogging.ServiceRecord service)
    {

        // Enum ToString gives the member name, for example "ExchangeServers".
        if ( !string.Equals(service.Source, Provider.ToString(), StringComparison.OrdinalIgnoreCase) &&
             !string.Equals(service.Source, ChangeProviderType.ActiveDirectory.ToString(), StringComparison.OrdinalIgnoreCase) )
            return false; 

        return true; 
    }
}
