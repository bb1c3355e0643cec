/*
 * Renders a PrincipalInfo as one brace-wrapped line of text, listing only the fields that are set,
 * plus IsGroup.
 */
using System.Security.Principal;
using System.Text;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Sit.Collect.PrincipalProcessor {
    internal static class MembershipHelper {
        public static string ToString(PrincipalInfo principalInfo) {
            StringBuilder sb = new StringBuilder();
            sb.Append('{');
            // A null input yields "{<null>}" instead of throwing.
            if (principalInfo == null) {
                sb.Append("<null>");
            }
            else {
                if (principalInfo.LogonName != null) {
                    // Each field is written with a leading ", ", so a filled result reads like "{,
                    // LogonName:x, IsGroup:True}".
                    sb.Append(", LogonName:" + principalInfo.LogonName + "");
                }

                if (principalInfo.DistinguishedName != null) {
                    sb.Append(", DistinguishedName:" + principalInfo.DistinguishedName + "");
                }

                if (principalInfo.BinarySid != null) {
                    // SecurityIdentifier reads the SID from offset 0 and prints its S-1-... string
                    // form; malformed bytes make it throw.
                    sb.Append(", Sid:" + new SecurityIdentifier(principalInfo.BinarySid, 0) + "");
                }

                // A missing IsGroup prints as "null", so this field appears for every non-null
                // input.
                string value = principalInfo.IsGroup.HasValue ? principalInfo.IsGroup.ToString() : "null";
                sb.Append(", IsGroup:" + value);
            }

            sb.Append('}');
            return sb.ToString();
        }
    }
}
