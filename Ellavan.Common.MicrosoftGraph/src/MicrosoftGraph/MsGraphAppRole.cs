/*
 * Describes an app role as a data contract whose members map to camelCase JSON keys. Every member
 * is optional, so a payload that lacks any of them still deserializes and leaves that member null.
 */
using System;
using System.Runtime.Serialization;

using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphAppRole : MsGraphObject
    {
        /// <summary>
        /// The override gives the role an empty relative path rather than one of its own.
        /// </summary>
        public override string RelativePath => String.Empty;

        [DataMember(Name = "allowedMemberTypes", IsRequired = false)]
        public string[] AllowedMemberTypes { get; set; }

        [DataMember(Name = "description", IsRequired = false)]
        public string Description { get; set; }

        [DataMember(Name = "displayName", IsRequired = false)]
        public string DisplayName { get; set; }

        [DataMember(Name = "isEnabled", IsRequired = false)]
        public bool? IsEnabled { get; set; }

        [DataMember(Name = "origin", IsRequired = false)]
        public string Origin { get; set; }

        [DataMember(Name = "value", IsRequired = false)]
        public string Value { get; set; }
    }
}
