/*
 * Data contract for a password profile that maps each property to the named JSON member; the
 * nullable flags let an unset value be told apart from false.
 */
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphPasswordProfile
    {
        [DataMember(Name = "password")]
        public string Password { get; set; }

        [DataMember(Name = "forceChangePasswordNextSignIn")]
        public bool? ForceChangePasswordNextSignIn { get; set; }

        [DataMember(Name = "forceChangePasswordNextSignInWithMfa")]
        public bool? ForceChangePasswordNextSignInWithMfa { get; set; }
    }
}
