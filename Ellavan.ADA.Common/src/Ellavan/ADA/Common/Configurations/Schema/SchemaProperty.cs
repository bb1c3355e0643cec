/*
 * Describes one schema property: a name, a display name, a string-to-string value map and a map of
 * attribute flags to string settings. Instances are compared, sorted and matched by name alone,
 * and whether the property holds one value is read from the attribute map, defaulting to
 * single-valued.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Ellavan.ADA.Common.Configurations.Schema
{
    [Serializable]
    public class SchemaProperty : IComparable<SchemaProperty>, IEquatable<SchemaProperty>
    {
        #region fields

        private string name;

        private string friendlyName = string.Empty;

        private Dictionary<string, string> values;

        /// <summary>
        /// Starts as an empty map, so IsSingleValued can be called on a newly built instance; the
        /// values map, by contrast, stays null unless a constructor argument or the setter supplies
        /// it.
        /// </summary>
        private Dictionary<SchemaPropertyAttributes, string> attributes = new Dictionary<SchemaPropertyAttributes, string>();

        #endregion

        #region constructors

        public SchemaProperty()
        {
        }

        public SchemaProperty(string name, Dictionary<string, string> value)
        {
            this.name = name;
            this.values = value;
        }

        #endregion

        #region properties

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public string FriendlyName
        {
            get { return this.friendlyName; }
            set { this.friendlyName = value; }
        }

        /// <summary>
        /// Returns true when the IsSingleValued attribute is absent or its text cannot be parsed by
        /// Convert.ToBoolean; "False" in any letter case gives false, "true" gives true and "yes"
        /// falls back to true.
        /// </summary>
        public bool IsSingleValued()
        {
            bool returnValue;
            if (Attributes.ContainsKey(SchemaPropertyAttributes.IsSingleValued))
            {
                string s = Attributes[SchemaPropertyAttributes.IsSingleValued];
                try
                {
                    bool b = Convert.ToBoolean(s);
                    returnValue = b;
                }
                catch
                {
                    bool b = true;
                    returnValue = b;
                }
            }
            else
                return true;
            return returnValue;
        }


        public Dictionary<string, string> Values
        {
            get { return this.values; }
            set { this.values = value; }
        }

        public Dictionary<SchemaPropertyAttributes, string> Attributes
        {
            get { return this.attributes; }
            set { this.attributes = value; }
        }

        #endregion

        #region IEquatable

        /// <summary>
        /// Two properties are equal when their names match with ordinal, case-sensitive string
        /// equality; friendly name, values and attributes are ignored.
        /// </summary>
        public bool Equals(SchemaProperty other)
        {
            SchemaProperty other1 = other;
            if (other1 == null) return false;
            return name == other.name;
        }

        #endregion

        #region IComparable

        /// <summary>
        /// Sorting uses culture-sensitive comparison of the names, so it can order differently from
        /// the ordinal test in Equals; a null argument raises ArgumentException.
        /// </summary>
        public int CompareTo(SchemaProperty other)
        {
            SchemaProperty other1 = other;
            if (other1 == null) throw new ArgumentException();
            return name.CompareTo(other.name);
        }

        #endregion

        #region methods

        public override bool Equals(object obj)
        {
            object obj1 = obj;
            if (obj1 == null) return false;
            return Equals((SchemaProperty)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }
}
