/*
 * Permission grant model that implements the same interface as GraphObject on its own instead of
 * inheriting from it, so it repeats the reflection helpers. Its expiry time is stamped at
 * construction and can only be set inside the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    [DataContract]
    public class OAuth2PermissionGrant : IGraphObject
    {
        public OAuth2PermissionGrant()
        {
            // Stamps the current UTC time as text in 24-hour form, with a space between date and
            // time and no zone suffix, so a new grant's expiry equals its creation moment.
            this.expiryTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        }

        [DataMember(IsRequired = false)]
        public string clientId { get; set; }

        [DataMember(IsRequired = false)]
        public string consentType { get; set; }

        [DataMember(IsRequired = false)]
        public string expiryTime { get; private set; }

        [DataMember(IsRequired = false)]
        public string principalId { get; set; }

        [DataMember(IsRequired = false)]
        public string resourceId { get; set; }

        [DataMember(IsRequired = false)]
        public string scope { get; set; }

        [DataMember(IsRequired = false)]
        public string startTime { get; set; }

        /// <summary>
        /// Only this member has an explicit Name; the others serialize under their lowercase
        /// property names, which the value map also uses as keys.
        /// </summary>
        [DataMember(Name = "objectId", IsRequired = false)]
        public string ObjectId { get; set; }

        readonly string _relativePath;
        public string RelativePath => _relativePath;

        public IList<PropertyInfo> GetDataMemberProperties()
        {
            var properties = GetType().GetProperties();

            var list = properties.Where(p => p.IsDefined(typeof(DataMemberAttribute), false));

            return list.ToList();
        }

        public IDictionary<string, string> GetDataMemberPropertyValues()
        {
            IDictionary<string, string> propValues = new Dictionary<string, string>();
            var properties = GetType().GetProperties();
            foreach (var propertyInfo in properties)
            {
                if (propertyInfo.IsDefined(typeof(DataMemberAttribute), false))
                {
                    var dma = (DataMemberAttribute)System.Attribute.GetCustomAttribute(propertyInfo, typeof(DataMemberAttribute));

                    if (dma != null && propertyInfo.GetValue(this, null) != null)
                    {
                        // Every contract member here is a string, so each value goes in unchanged;
                        // unset ones such as startTime are left out.
                        propValues.Add(dma.Name ?? propertyInfo.Name, propertyInfo.GetValue(this, null).ToString());
                    }
                }
            }

            return propValues;
        }
    }
}
