/*
 * Searches an object's explicit and inherited audit rules for the first one that matches a given
 * audit ace on identity, flags and rights, and returns null when none does.
 */
using System.DirectoryServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Ellavan.ADA.PreflightAudit
{
    internal static class ActiveDirectoryAudit
    {
        internal static ActiveDirectoryAuditRule FindCorrespondingAuditRule(ActiveDirectorySecurity activeDirectorySecurity, KnownAce systemAce)
        {
            // Requesting SecurityIdentifier references makes each rule's identity a SID string
            // that can be compared with the ace's SID.
            foreach (ActiveDirectoryAuditRule foundAuditRule in activeDirectorySecurity.GetAuditRules(true, true, typeof(SecurityIdentifier)))
            {
                if (foundAuditRule.IdentityReference.Value != systemAce.SecurityIdentifier.Value)
                {
                    continue;
                }

                if (foundAuditRule.InheritanceFlags != systemAce.InheritanceFlags)
                {
                    continue;
                }

                // This tests the ace, not the rule, so an ace that is not a system audit ace
                // matches no rule at all.
                if ((systemAce.AceType & AceType.SystemAudit) != AceType.SystemAudit)
                {
                    continue;
                }

                if (foundAuditRule.PropagationFlags != systemAce.PropagationFlags)
                {
                    continue;
                }

                if (foundAuditRule.InheritanceFlags != systemAce.InheritanceFlags)
                {
                    continue;
                }

                if (foundAuditRule.IsInherited != systemAce.IsInherited)
                {
                    continue;
                }

                if (foundAuditRule.AuditFlags != systemAce.AuditFlags)
                {
                    continue;
                }

                // The rule's rights are compared as a raw integer with the ace mask, so only an
                // exact mask matches, not a subset or superset.
                var systemRights = foundAuditRule.ActiveDirectoryRights;
                var systemRightsDomainAceInt = (int)systemRights;
                if (systemRightsDomainAceInt != systemAce.AccessMask)
                {
                    continue;
                }

                return foundAuditRule;
            }

            return null;
        }
    }
}
