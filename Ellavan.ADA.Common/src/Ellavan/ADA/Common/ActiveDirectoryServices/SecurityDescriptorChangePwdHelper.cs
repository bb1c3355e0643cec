/*
 * Decides from a security descriptor whether a user is blocked from changing their own password.
 * It walks the DACL looking for deny object ACEs whose object type equals
 * userPasswordChangeAllowExtendedRight. It notes separately whether such an ACE names Everyone and
 * whether one names Self, and only both together count as "cannot change". Allow ACEs and deny
 * ACEs for other trustees are ignored.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Ellavan.ADA.Common.ActiveDirectoryServices
{
    public class SecurityDescriptorChangePwdHelper
    {
        /// <summary>
        /// Private readonly class variables
        /// </summary>
        static readonly Guid userPasswordChangeAllowExtendedRight = new Guid("{ab721a53-1e2f-11d0-9819-00aa0040529b}");
        /// <summary>
        /// World SID (S-1-1-0, Everyone) and Self SID (S-1-5-10); the null domain argument is
        /// accepted because neither SID is domain-relative.
        /// </summary>
        static readonly SecurityIdentifier employeeDeniedIdentity = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
        static readonly SecurityIdentifier principalSelfDeniedIdentity = new SecurityIdentifier(WellKnownSidType.SelfSid, null);

        /// <summary>
        /// Identify whether the login user have "Change Password"    permission for the     specific account.
        /// </summary>
        /// <param name="sddlForm">String of the Security Descriptor.</param>
        public static bool UserCannotChangePassword(string sddlForm)
        {
            // Parses SDDL text; malformed text throws from the RawSecurityDescriptor constructor
            // before any ACE is examined.
            return UserCannotChangePassword(
                new RawSecurityDescriptor(sddlForm));
        }

        /// <summary>
        /// Identify whether the login user have  "Change Password"  permission for the specific  account.
        /// </summary>
        /// <param name="securityDescriptor">Security Descriptor</param>
        public static bool UserCannotChangePassword(RawSecurityDescriptor securityDescriptor)
        {
            List<GenericAce> allAce = new List<GenericAce>();
            List<ObjectAce> allChangePasswordAce = new List<ObjectAce>();
            List<ObjectAce> employeeChangePasswordAce = new List<ObjectAce>();
            List<ObjectAce> principalSelfChangePasswordAce = new List<ObjectAce>();
            List<ObjectAce> deniedAce = new List<ObjectAce>();
            //By default, it's false
            bool isDeniedForEmployee = false;
            bool isDeniedForPrincipalSelf = false;

            // A descriptor without a DACL has a null DiscretionaryAcl, and enumerating it throws.
            foreach (GenericAce ace in securityDescriptor.DiscretionaryAcl)
            {
                allAce.Add(ace);
                // Only object ACEs carry an object type GUID, so plain ACEs can never match the
                // password-change right.
                if (ace is ObjectAce && (ace as ObjectAce).ObjectAceType == userPasswordChangeAllowExtendedRight)
                {
                    allChangePasswordAce.Add(ace as ObjectAce);
                    if (ace.AceType == AceType.AccessDeniedObject)
                    {
                        deniedAce.Add(ace as ObjectAce);
                        if (Object.Equals((ace as ObjectAce).SecurityIdentifier, employeeDeniedIdentity))
                        {
                            employeeChangePasswordAce.Add(ace as ObjectAce);
                            isDeniedForEmployee = true;
                        }
                        else if (Object.Equals((ace as ObjectAce).SecurityIdentifier, principalSelfDeniedIdentity))
                        {
                            principalSelfChangePasswordAce.Add(ace as ObjectAce);
                            isDeniedForPrincipalSelf = true;
                        }
                    }
                }
            }
            // Example: a DACL that denies the right to Everyone but not to Self returns false.
            return isDeniedForEmployee && isDeniedForPrincipalSelf;
        }

    }
}
