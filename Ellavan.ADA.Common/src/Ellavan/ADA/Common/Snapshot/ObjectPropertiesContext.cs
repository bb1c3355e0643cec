/*
 * Stores property name/value pairs for one object Guid in a mutable dictionary whose keys ignore
 * case. Values are added or replaced through UpdatePropertyValue, read back by name, or enumerated
 * as pairs.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.Snapshot
{

    public class ObjectPropertiesContext : IObjectPropertiesContext
    {
        Guid _objectId;

        public ObjectPropertiesContext(Guid objectId)
        {
            ObjectId = objectId;
        }

        #region IObjectPropertiesReadContext Members

        public string GetPropertyValue(string propertyName)
        {
            string result;
            // Missing properties and properties stored as null both come back as an empty string,
            // so callers never receive null here.
            if (!internalDictionary.TryGetValue(propertyName, out result) || result == null)
                result = string.Empty;
            return result;
        }

        public bool TryGetPropertyValue(string propertyName, out string propertyValue)
        {
            // Unlike GetPropertyValue, this can return true with a null value if null was stored.
            return internalDictionary.TryGetValue(propertyName, out propertyValue);
        }

        public Guid ObjectId
        {
            get
            {
                return _objectId;
            }
            private set
            {
                _objectId = value;
            }
        }
        #endregion



        /// <summary>
        /// OrdinalIgnoreCase makes "Name" and "name" the same key. Writing one after the other
        /// keeps a single entry holding the later value.
        /// </summary>
        readonly Dictionary<string, string> internalDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void UpdatePropertyValue(string propertyName, string value)
        {
            // The indexer inserts a new key or overwrites an existing one. Composite merges rely
            // on this to let later contexts win.
            internalDictionary[propertyName] = value;
            
        }

        #region IEnumerable<KeyValuePair<string,string>> Members

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return internalDictionary.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
