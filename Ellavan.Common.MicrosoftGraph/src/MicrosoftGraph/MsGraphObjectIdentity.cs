// Written from its callers (MsGraphUser.Identities; 102's UserConverter): one sign-in identity of a
// user.
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphObjectIdentity
    {
        [DataMember(Name = "signInType")]
        public string SignInType { get; set; }

        [DataMember(Name = "issuer")]
        public string Issuer { get; set; }

        [DataMember(Name = "issuerAssignedId")]
        public string IssuerAssignedId { get; set; }
    }
}
