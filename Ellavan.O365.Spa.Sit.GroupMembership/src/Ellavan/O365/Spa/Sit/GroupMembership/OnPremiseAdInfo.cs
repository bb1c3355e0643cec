// Written from its callers (PrincipalInfo, PrincipalInfoMapper, 126's PrincipalProcessor): the
// on-premises Active Directory details of a principal synchronised to Azure AD.
using System;

namespace Ellavan.O365.Spa.Sit.GroupMembership
{
    public class OnPremiseAdInfo : ICloneable
    {
        public string DomainName { get; set; }
        public string Upn { get; set; }
        public string Sid { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
