/*
 * Describes one OAuth 2.0 permission scope as a data contract built on MsGraphObject. Each
 * property maps to a camelCase member name.
 */
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using System;
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph.MsGraphDataModel
{
    // https://docs.microsoft.com/ru-ru/graph/api/resources/application?view=graph-rest-1.0
    [DataContract]
    public class MsGraphOAuth2Permission : MsGraphObject
    {
        /// <summary>
        /// Every member here sets EmitDefaultValue to false, so null or default values are left out
        /// when serialized and only set properties are sent.
        /// </summary>
        [DataMember(Name = "adminConsentDescription", IsRequired = false, EmitDefaultValue = false)]
        public string AdminConsentDescription { get; set; }

        [DataMember(Name = "adminConsentDisplayName", IsRequired = false, EmitDefaultValue = false)]
        public string AdminConsentDisplayName { get; set; }

        /// <summary>
        /// Since this bool is not nullable, false is its default and is never emitted, and a
        /// missing member reads back as false.
        /// </summary>
        [DataMember(Name = "isEnabled", IsRequired = false, EmitDefaultValue = false)]
        public bool IsEnabled { get; set; }

        [DataMember(Name = "type", IsRequired = false, EmitDefaultValue = false)]
        public string Type { get; set; }

        [DataMember(Name = "userConsentDescription", IsRequired = false, EmitDefaultValue = false)]
        public string UserConsentDescription { get; set; }

        [DataMember(Name = "userConsentDisplayName", IsRequired = false, EmitDefaultValue = false)]
        public string UserConsentDisplayName { get; set; }

        [DataMember(Name = "value", IsRequired = false, EmitDefaultValue = false)]
        public string Value { get; set; }
    }
}
