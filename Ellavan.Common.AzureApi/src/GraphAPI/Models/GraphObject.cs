/*
 * Base for directory objects that carry an id and object type and make each subclass supply its
 * fixed path. Reflection over the [DataMember] properties either lists them or turns their
 * non-null values into a name-to-string map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    [DataContract]
    public abstract class GraphObject : IGraphObject
    {
        [DataMember(Name = "objectId", IsRequired = false)]
        public string ObjectId { get; set; }

        [DataMember(Name = "objectType", IsRequired = false)]
        public string ObjectType { get; set; }

        public abstract string RelativePath { get; }

        public IList<PropertyInfo> GetDataMemberProperties()
        {
            var properties = this.GetType().GetProperties();

            return properties.Where(p => p.IsDefined(typeof(DataMemberAttribute), false)).ToList();
        }

        public IDictionary<string, string> GetDataMemberPropertyValues()
        {
            IDictionary<string, string> propValues = new Dictionary<string, string>();

            var properties = this.GetType().GetProperties();

            foreach (var propertyInfo in properties)
            {
                if (propertyInfo.IsDefined(typeof(DataMemberAttribute), false))
                {
                    var dma =
                        (DataMemberAttribute)
                            Attribute.GetCustomAttribute(propertyInfo, typeof(DataMemberAttribute));

                    if (dma != null && propertyInfo.GetValue(this, null) != null)
                    {
                        // Keys use the contract name when one is set, else the property name, so
                        // Group.DisplayName becomes "displayName". Null values are skipped, and
                        // two properties sharing one key would make Add throw.
                        propValues.Add(dma.Name ?? propertyInfo.Name, propertyInfo.GetValue(this, null).ToString());
                    }
                }
            }

            return propValues;
        }
    }
}
