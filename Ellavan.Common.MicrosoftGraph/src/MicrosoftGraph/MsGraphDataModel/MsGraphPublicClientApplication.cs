/*
 * Redirect URI list of a public client; a null list is left out of the serialized output.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph.MsGraphDataModel
{
    [DataContract]
    public class MsGraphPublicClientApplication
    {
        [DataMember(Name = "redirectUris", IsRequired = false, EmitDefaultValue = false)]
        public List<string> RedirectUris { get; set; }
    }
}
