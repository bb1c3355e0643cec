/*
 * Turns directory objects into PrincipalInfo records. FromSuperPrincipal compares the object's
 * type string with the name the primary formatter gives each ObjectKind, and the first match
 * decides which claim and identity fields are filled. A type that matches no kind keeps Unknown
 * and null values. FromUserObject maps objects that are already known to be users. Both methods
 * mark a user as external only when UserType is present.
 */
using Ellavan.O365.Spa.Sit.GroupMembership;
using Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model;
using Ellavan.O365.Spa.GroupMembers.GroupMembership.Graph.Model;

internal sealed class PrincipalMapper
{
    public static PrincipalInfo FromSuperPrincipal( SuperPrincipalObject x )
    {
        // Type matching depends on this formatter producing exactly the strings found in
        // ObjectType, since == is an ordinal, case-sensitive comparison.
        INameFormatter names = ResolverRegistry.Primary;
        var result = new PrincipalInfo();
        result.DisplayName = x.DisplayName;
        result.AadObjectId = x.ObjectId;
        result.Mail = x.Mail;
        result.GroupClaimType = GroupClaimType.Unknown;
        result.IdentityPrincipalType = IdentityPrincipalType.Unknown;
        // Null here means not determined. Service principal, device and contact matches leave both
        // flags null.
        result.IsGroupClaim = null;
        result.IsExternalIdentity = null;
        string objectType = x.ObjectType;
        if (objectType == names.FormatName(ObjectKind.Group))
        {
            result.IsGroupClaim  = true;
            result.GroupClaimType = GroupClaimType.Group;
            // Only group matches set the security-group flag.
            result.IsSecurityGroupClaim = x.SecurityEnabled;
            result.IsExternalIdentity = false;
        }
        else if (objectType == names.FormatName(ObjectKind.Role))
        {
            result.IsGroupClaim = true;
            result.GroupClaimType = GroupClaimType.Role;
            result.IsExternalIdentity = false;
            result.RoleTemplateId = x.RoleTemplateId;
        }
        else if (objectType == names.FormatName(ObjectKind.User))
        {
            result.IsGroupClaim = false;
            result.LogonName = x.LogonName;
            // A null or empty UserType leaves IsExternalIdentity null. "Guest" gives true, while
            // "Member" or "guest" gives false.
            if (!string.IsNullOrEmpty(x.UserType)){
                result.IsExternalIdentity = (x.UserType == UserTypeValues.Guest);
            }
            // GroupClaimType stays Unknown for users.
            result.IdentityPrincipalType = IdentityPrincipalType.User;
        }
        else if (objectType == names.FormatName(ObjectKind.ServicePrincipal))
        {
            result.IdentityPrincipalType = IdentityPrincipalType.Service;
        }
        else if (objectType == names.FormatName(ObjectKind.Device))
        {
            result.IdentityPrincipalType = IdentityPrincipalType.Device;
        }
        else if (objectType == names.FormatName(ObjectKind.OrgContact))
        {
            result.IdentityPrincipalType = IdentityPrincipalType.Contact;
        }
        return result;
    }

    public static PrincipalInfo FromUserObject(UserObject x)
    {
        var result = new PrincipalInfo();
        result.DisplayName = x.DisplayName;
        result.AadObjectId = x.ObjectId;
        result.Mail = x.Mail;
        result.LogonName = x.LogonName;
        result.IsGroupClaim = false;
        // This follows the same guest rule as FromSuperPrincipal.
        if (!string.IsNullOrEmpty(x.UserType)) {
            result.IsExternalIdentity = ( x.UserType == UserTypeValues.Guest );
        }
        result.IdentityPrincipalType = IdentityPrincipalType.User;
        return result;
    }
} //class
