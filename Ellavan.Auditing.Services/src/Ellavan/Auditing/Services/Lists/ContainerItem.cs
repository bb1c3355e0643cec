using System;

namespace Ellavan.Auditing.Services.Lists
{
    /// <summary>
    /// Missing from the tree; the members this assembly calls, as they stand in 011's
    /// Ellavan.ADA.Common.EllavanLists.ContainerItem. A type/property pair used as a key: equality
    /// and hashing ignore case, and null is stored as empty.
    /// </summary>
    public class ContainerItem
    {
        private string _objectType = string.Empty;
        private string _propertyName = string.Empty;

        public string ObjectType
        {
            get { return _objectType; }
            set { _objectType = value ?? string.Empty; }
        }

        public string PropertyName
        {
            get { return _propertyName; }
            set { _propertyName = value ?? string.Empty; }
        }

        public override bool Equals(object obj)
        {
            var item = obj as ContainerItem;
            return item != null &&
                   item.PropertyName.Equals(PropertyName, StringComparison.OrdinalIgnoreCase) &&
                   item.ObjectType.Equals(ObjectType, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(ObjectType) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(PropertyName);
        }

        /// <summary>
        /// "type|property", or just the type when there is no property; wildcard patterns are
        /// matched against this text.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(PropertyName))
                return ObjectType;

            return string.Format("{0}|{1}", ObjectType, PropertyName);
        }
    }
}
