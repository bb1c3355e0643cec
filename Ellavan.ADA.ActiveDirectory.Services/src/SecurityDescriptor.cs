/*
 * Builds a self-relative security descriptor whose discretionary ACL is present but holds no
 * entries, created as revision 2 with zero capacity.
 */
using System.Security.AccessControl;

namespace Ellavan.ADA.ActiveDirectory.Services
{
    public static class SecurityDescriptor
    {
        public static RawSecurityDescriptor Default()
        {
            var ret = new RawSecurityDescriptor(string.Empty)
            {
                DiscretionaryAcl = new RawAcl(2, 0)
            };

            ret.SetFlags(ControlFlags.DiscretionaryAclPresent | ControlFlags.SelfRelative);

            return ret;
        }
    }
}
