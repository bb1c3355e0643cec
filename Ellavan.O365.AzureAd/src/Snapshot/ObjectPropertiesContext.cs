/*
 * Holds one object's id together with string property values keyed by property name, where names
 * match regardless of case.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public class ObjectPropertiesContext : IObjectPropertiesContext
    {
        /// <summary>
        /// OrdinalIgnoreCase makes "DisplayName" and "displayname" the same entry.
        /// </summary>
        private readonly Dictionary<string, string> _propertyValueDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ObjectPropertiesContext(Guid objectId)
        {
            this.SetObjectId(objectId);
        }

        public bool TryGetPropertyValue(string propertyName, out string value)
        {
            value = null;
            // A missing property returns false and leaves value null.
            return this._propertyValueDictionary.TryGetValue(propertyName, out value);
        }

        public Guid ObjectId { get; private set; }

        private void SetObjectId(Guid objectId)
        {
            this.ObjectId = objectId;
        }

        public void UpdatePropertyValue(string propertyName, string value)
        {
            // The indexer inserts or overwrites, so the last value set for a name (in any casing)
            // wins.
            this._propertyValueDictionary[propertyName] = value;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            // This enumerates the live dictionary, so updating a property while enumerating
            // throws.
            return this._propertyValueDictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
