/*
 * Holds one directory attribute by name and exposes the values of its search-result value
 * collections as one flat, lazily produced sequence.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace Ellavan.Common.ActiveDirectory
{
    public class ActiveDirectoryProperty
    {
        private string _name;
        private List<ResultPropertyValueCollection> _propValues =
            new List<ResultPropertyValueCollection>();

        internal ActiveDirectoryProperty(string name)
        {
            SetPropertyName(name);
        }

        public string Name
        {
            get { return _name; }
        }

        public IEnumerable<Object> Value
        {
            get
            {
                // Walks the collections in list order and yields each element in turn, so an empty
                // list gives an empty sequence; each new enumeration reruns the loops and reflects
                // the list as it is at that moment.
                foreach (ResultPropertyValueCollection coll in _propValues)
                {
                    foreach (Object o in coll)
                        yield return o;
                }
            }
        }

        private void SetPropertyName(string name)
        {
            _name = name;
        }
    }
}
