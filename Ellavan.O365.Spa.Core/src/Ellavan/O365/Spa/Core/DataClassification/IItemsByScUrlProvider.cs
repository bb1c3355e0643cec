/*
 * Returns the host item keys that match a given scUrl, possibly several of them.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Core.DataClassification
{
    public interface IItemsByScUrlProvider
    {
        IEnumerable<HostItemKey> Get(string scUrl);
    }
}
