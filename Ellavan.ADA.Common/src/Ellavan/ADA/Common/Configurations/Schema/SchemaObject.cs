/*
 * Holds one serializable schema entry that pairs an object type name with its property list;
 * instances sort by type name.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.Configurations.Schema
{
    [Serializable()]
    public class SchemaObject : IComparable<SchemaObject>
    {
        /// <summary>
        /// Starts as an empty string, while properties stays null when the parameterless
        /// constructor is used.
        /// </summary>
        string objectType = string.Empty;
        List<SchemaProperty> properties;

        public SchemaObject()
        {
        }

        public SchemaObject(string objectType, List<SchemaProperty> properties)
        {
            this.objectType = objectType;
            this.properties = properties;
        }

        public string ObjectType
        {
            get
            {
                return objectType;
            }
            set
            {
                this.objectType = value;
            }
        }

        public List<SchemaProperty> Properties
        {
            get
            {
                return properties;
            }
            set
            {
                this.properties = value;
            }
        }

        #region IComparable<SchemaObject> Members

        /// <summary>
        /// Compares type names with string.CompareTo, which is culture-sensitive. A null other
        /// throws ArgumentException, and a null type on this instance throws
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(SchemaObject other)
        {
            if (other == null)
            {
                throw new ArgumentException();
            }
            return this.objectType.CompareTo(other.objectType);
        }

        #endregion
    }
}
