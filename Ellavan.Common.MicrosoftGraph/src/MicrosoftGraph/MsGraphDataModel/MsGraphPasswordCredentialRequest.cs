/*
 * Request body that wraps one credential under the "passwordCredential" key.
 */
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;

namespace Ellavan.Common.MicrosoftGraph.MsGraphDataModel
{
    [DataContract]
    internal sealed class MsGraphPasswordCredentialRequest : MsGraphObject
    {
        [DataMember(Name = "passwordCredential")]
        public MsGraphPasswordCredential PasswordCredential { get; set; }
    }
}
