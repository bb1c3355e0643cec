/*
 * Describes an object scheme as a list of named, typed properties plus indexes over them, and
 * checks that such a scheme is self-consistent. Property names are compared ignoring case. The
 * checks return false at the first problem they find.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.SitServiceWorkflow
{
    public class ObjectIndex
    {
        public List<string> Properties { get; set; }
        public bool Unique { get; set; }
    }

    public class ObjectProperty
    {
        public ObjectProperty()
        { }

        public ObjectProperty(string name, SchemeType schemeType, string valueType = null)
        {
            Name = name;
            SchemeType = schemeType;
            ValueType = valueType;
        }

        public string Name { get; set; }
        /// <summary>
        /// Parameterless construction leaves SchemeType at InObject; the other constructor always
        /// sets it from its argument.
        /// </summary>
        public SchemeType SchemeType { get; set; } = SchemeType.InObject;
        public string ValueType { get; set; }
    }

    public class ObjectScheme
    {
        private readonly List<ObjectIndex> _indexes = new List<ObjectIndex>();
        private readonly List<ObjectProperty> _properties = new List<ObjectProperty>();

        public ObjectScheme() { }
        
        /// <summary>
        /// Get-only lists handed out by reference; callers fill the scheme by adding to them.
        /// </summary>
        public List<ObjectIndex> Indexes => _indexes;

        public List<ObjectProperty> Properties => _properties;
    }

    public class ObjectSchemeServices
    {
        public static bool CheckPropertiesConsistency(IEnumerable<ObjectProperty> properties) =>
            CheckPropertiesConsistency(properties.Select(ob => ob.Name));

        /// <summary>
        /// Returns false at the first name that repeats an earlier one ignoring case, for example
        /// "name" after "Name"; an empty sequence passes.
        /// </summary>
        public static bool CheckPropertiesConsistency(IEnumerable<string> properties)
        {
            var tmp = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var property in properties)
            {
                if (tmp.Contains(property))
                    return false;

                tmp.Add(property);
            }

            return true;
        }

        public static bool CheckIndexesConsistency(IEnumerable<string> properties, IEnumerable<ObjectIndex> indexes)
        {
            var refPropList = new HashSet<string>(properties, StringComparer.OrdinalIgnoreCase);
            var indexesCheck = new HashSet<string>();

            foreach (var index in indexes)
            {
                // The key joins the names in their listed order and is compared case-sensitively,
                // so [A,B] and [B,A], or [A] and [a], count as different indexes; only an exact
                // repeat fails.
                var indexKey = string.Join("<indexkey>", index.Properties.ToArray());
                if (indexesCheck.Contains(indexKey))
                {
                    System.Diagnostics.Trace.TraceInformation($"[ SchemeManager.CheckIndexesConsistency ] Found duplicate in index {indexKey}");
                    return false;
                }

                indexesCheck.Add(indexKey);
                // Within one index, each property must exist in the reference list and appear only
                // once, both ignoring case.
                var propListTmp = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var property in index.Properties)
                {
                    if (!refPropList.Contains(property))
                    {
                        System.Diagnostics.Trace.TraceInformation($"[ SchemeManager.CheckIndexesConsistency ] Not found index property {property}");
                        return false;
                    }
                    if (propListTmp.Contains(property))
                    {
                        System.Diagnostics.Trace.TraceInformation($"[ SchemeManager.CheckIndexesConsistency ] Found duplicate index property {property}");
                        return false;
                    }
                    propListTmp.Add(property);
                }
            }
            return true;
        }
    }
}
