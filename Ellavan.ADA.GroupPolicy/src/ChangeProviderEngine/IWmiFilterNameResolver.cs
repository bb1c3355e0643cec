/*
 * Maps a query domain name and a Guid key to a display name.
 */
using System;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    interface IWmiFilterNameResolver
    {
        string DisplayName(string queryDomainName, Guid key);
    }
}
