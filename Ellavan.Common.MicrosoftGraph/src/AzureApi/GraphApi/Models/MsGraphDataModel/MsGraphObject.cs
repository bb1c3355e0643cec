/*
 * Base for the graph data models. It stores the id and a type label and exposes a virtual request
 * path. Reflection over the runtime type finds the members that carry DataMemberAttribute, so
 * subclasses get their own members listed without extra code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi.Common;

namespace Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel
{
    [DataContract]
    public class MsGraphObject : IGraphObject
    {
        /// <summary>
        /// Only ever null, so the base RelativePath returns null unless a subclass overrides it.
        /// </summary>
        private readonly string relativePath = null;

        private string objectId;

        private string objectType;

        public virtual string RelativePath
        {
            get
            {
                return relativePath;
            }
        }

        /// <summary>
        /// EmitDefaultValue false leaves id out of the serialized output while it is null.
        /// </summary>
        [DataMember(Name = "id", IsRequired = false, EmitDefaultValue = false)]
        public string ObjectId
        {
            get
            {
                return objectId;
            }
            set
            {
                objectId = value;
            }
        }

        /// <summary>
        /// Has no DataMember attribute, so it is neither serialized nor listed by the helpers
        /// below.
        /// </summary>
        public string ObjectType
        {
            get
            {
                return objectType;
            }
            set
            {
                objectType = value;
            }
        }

        public IList<PropertyInfo> GetDataMemberProperties()
        {
            return GetType().GetProperties().Where((PropertyInfo property) => property.IsDefined(typeof(DataMemberAttribute), false)).ToList();
        }

        /// <summary>
        /// Keys are the attribute names, not the property names. Null values are skipped and other
        /// values go through ToString. Two properties that share one attribute name make Add throw.
        /// </summary>
        public IDictionary<string, string> GetDataMemberPropertyValues()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            PropertyInfo[] properties = GetType().GetProperties();
            foreach (PropertyInfo propertyInfo in properties)
            {
                if (propertyInfo.IsDefined(typeof(DataMemberAttribute), inherit: false))
                {
                    DataMemberAttribute dataMemberAttribute = (DataMemberAttribute)Attribute.GetCustomAttribute(propertyInfo, typeof(DataMemberAttribute), inherit: true);
                    if (dataMemberAttribute != null && propertyInfo.GetValue(this, null) != null)
                    {
                        dictionary.Add(dataMemberAttribute.Name, propertyInfo.GetValue(this, null).ToString());
                    }
                }
            }

            return dictionary;
        }
    }
}
