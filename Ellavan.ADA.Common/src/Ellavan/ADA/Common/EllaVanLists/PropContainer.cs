/*
 * Holds a string-to-string property map, either empty or loaded from an IDataReader. Lookups by
 * name test each key against the requested name with AD_Utils.IsInWildcards. Several values can be
 * stored in one entry joined by ';'. MapPropName and GetPropValue return the first matching entry
 * in dictionary enumeration order, so when patterns overlap the result depends on that order. Save
 * writes the map back through the reader given to the constructor.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.Common.EllavanLists
{
    public class PropContainer
    {
        IDataReader reader = null;
        Dictionary<string, string> propMap = new Dictionary<string, string>();
        /// <summary>
        /// Separator used to join and split the values of a multi-valued entry.
        /// </summary>
        readonly string MulCharAsString = ";";
        public PropContainer()
        {
            propMap = new Dictionary<string, string>();
        }
        public PropContainer(IDataReader dataReader, bool readCommentedRows)
        {
            reader = dataReader;
            propMap = dataReader.GetData(readCommentedRows);
        }
        public Dictionary<string, string> Properties { get { return propMap; } }
        /// <summary>
        /// Returns the value of the first key that matches s, or s itself when no key matches.
        /// </summary>
        public virtual string MapPropName(string s)
        {
            // use property map to convert  .NET property name to AD property name
            foreach (var item in propMap)
            {
                if (AD_Utils.IsInWildcards(s, item.Key.ToString()))
                {
                    string sOut = item.Value.ToString();
                    return sOut;
                }
            }
            return s;
        }

        /// <summary>
        /// Same wildcard scan as MapPropName, but returns null on a miss instead of echoing the
        /// name.
        /// </summary>
        public virtual string GetPropValue(string prop)
        {
            foreach (var item in propMap)
            {
                if (AD_Utils.IsInWildcards(prop, item.Key))
                {
                    return item.Value;
                }
            }
            return null;
        }
        /// <summary>
        /// Picks the i-th ';'-separated value. It returns null when nothing matches or when i is at
        /// or beyond the number of values.
        /// </summary>
        public virtual string GetPropValue(string prop, int i)
        {
            List<string> values = GetPropValues(prop);
            if (values != null)
                if (i < values.Count)
                    return values[i];
            return null;
        }
        /// <summary>
        /// Split keeps empty pieces, so "a;;b" gives three values with an empty one in the middle.
        /// It returns null, not an empty list, when no key matches.
        /// </summary>
        public virtual List<string> GetPropValues(string prop)
        {
            List<string> l = new List<string>();
            string val = GetPropValue(prop);
            if (val != null)
                foreach (string s in val.Split(MulCharAsString.ToCharArray()))
                    l.Add(s);
            else return null;
            return l;
        }
        public virtual List<string> GetListOfKeys()
        {
            return new List<string>(propMap.Keys);
        }
        public virtual List<string> GetListOfValues()
        {
            return new List<string>(propMap.Values);
        }
        public virtual bool ContainsProp(string s)
        {
            return propMap.ContainsKey(s);
        }
        /// <summary>
        /// Uses an exact key lookup rather than the wildcard match, and keeps the first value when
        /// the name already exists.
        /// </summary>
        public virtual void Add(string name, string value)
        {
            if (!propMap.ContainsKey(name))
                propMap.Add(name, value);
        }

        /// <summary>
        /// For an existing name with multi set, the new value is appended to the stored ones. For
        /// example, "a;b" plus "c" is built as "a;b;c;", and the trailing ';' is then removed to
        /// give "a;b;c".
        /// </summary>
        public virtual void Add(string name, string value, bool multi)
        {
            if (multi && this.propMap.ContainsKey(name))
            {
                List<string> vals = this.GetPropValues(name);
                vals.Add(value);
                value = string.Empty;
                foreach (string v in vals)
                    value = value + v + MulCharAsString;
                value = value.Remove(value.Length - 1);
                this.Update(name, value);
            }
            else
                Add(name, value);
        }
        /// <summary>
        /// Overwrites an existing exact key, otherwise adds it.
        /// </summary>
        public virtual void Update(string name, string value)
        {
            if (propMap.ContainsKey(name))
            {
                propMap[name] = value;
            }
            else Add(name, value);
        }
        /// <summary>
        /// Needs the reader constructor; the parameterless one leaves reader null.
        /// </summary>
        public void Save()
        {
            reader.WriteData(propMap);
        }
        /// <summary>
        /// Empties only the in-memory map; the stored data changes only on Save.
        /// </summary>
        public void Clear()
        {
            propMap.Clear();
        }
    }
}
