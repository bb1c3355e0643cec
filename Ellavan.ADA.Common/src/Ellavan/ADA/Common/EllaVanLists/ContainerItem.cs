/*
 * Key type for the list containers, holding an object type, a property name and a list of
 * prefixes. The setters turn null into empty strings, and equality, hashing and ToString use only
 * the type and the property, so prefixes never affect lookups.
 */
#region EllaVan

using System;
using System.Collections.Generic;
using System.Linq;

#endregion EllaVan

namespace Ellavan.ADA.Common.EllavanLists
{
    public class ContainerItem
    {
        private List<string> _prefixes = new List<string>();
        private string _objectType = string.Empty;
        private string _propertyName = string.Empty;

        public ContainerItem()
        {
        }

        public string[] Prefixes
        {
            get
            {
                // Returns a copy, so changing the array does not alter the item; the setter
                // likewise copies the values it is given.
                return _prefixes.ToArray();
            }
            set
            {
                _prefixes.Clear();
                if (value != null)
                    _prefixes.AddRange(value);
            }
        }
        public string ObjectType
        {
            get { return _objectType; }
            set { _objectType = value != null ? value : string.Empty; }
        }
        public string PropertyName
        {
            get { return _propertyName; }
            set { _propertyName = value != null ? value : string.Empty; }
        }
        #region object override

        // Using hash to remove the objects from the collection
        public override bool Equals(object obj)
        {
            var item = obj as ContainerItem;

            if (item == null)
                return false;

            return Equals(item);
        }
        /// <summary>
        /// Both fields are compared ordinally ignoring case, so "User|Mail" equals "user|mail"; obj
        /// must be non-null, which the object overload ensures before calling here.
        /// </summary>
        public bool Equals(ContainerItem obj)
        {
            if (obj.PropertyName.Equals(PropertyName, StringComparison.OrdinalIgnoreCase) &&
                obj.ObjectType.Equals(ObjectType, StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        public override int GetHashCode()
        {
            // Uses the same case-insensitive comparer as Equals, so equal items always get the
            // same hash in a set or dictionary.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(ObjectType) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(PropertyName);
        }

        public override string ToString()
        {
            // Gives "user" for type "user" with no property, and "user|mail" when the property is
            // "mail"; the containers' wildcard matching compares these strings.
            if (string.IsNullOrEmpty(PropertyName))
                return ObjectType;

            return string.Format("{0}|{1}", ObjectType, PropertyName);
        }

        #endregion object override

    }
}
