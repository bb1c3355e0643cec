/*
 * Property bag for one object, identified by ObjectId, holding string values under string names;
 * enumerating it yields the name/value pairs, and properties can be read with TryGetPropertyValue
 * or set with UpdatePropertyValue.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public interface IObjectPropertiesContext : IEnumerable<KeyValuePair<string, string>>
    {
        bool TryGetPropertyValue(string propertyName, out string value);

        void UpdatePropertyValue(string propertyName, string value);

        Guid ObjectId { get; }
    }
}
