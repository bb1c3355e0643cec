/*
 * Reads the credential, domain controller and first audit configuration from the command
 * parameters, converts that configuration into system ACE templates, and merges them into the
 * current SACL of the domain or configuration naming context. For each template, masks are folded
 * into matching audit ACEs where possible, and whatever is left is OR'd into one new ACE appended
 * to the SACL. The descriptor is written back to the same naming context only when something
 * changed. If no SACL was read, which includes the Schema context, an AuditConfigurationException
 * is thrown.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ellavan.Common.Messaging;
using Ellavan.AuditCore;
using Ellavan.Common.Services;
using Ellavan.ADA.Common.Audit;
using System.Security.AccessControl;
using System.DirectoryServices;
using System.Security.Principal;
using Ellavan.ADA.Common;
using Ellavan.ADA.PreflightAudit.Properties;

namespace Ellavan.ADA.PreflightAudit.Handler
{
    public class SetSaclCommandHandler : CommandHandler
    {
        protected override DataResponse CreateResponseCore(Command command, CancellationToken cancellationToken)
        {
            Trace.TraceInformation("SetSaclCommandHandler");
            // First throws when the AccountInfo parameter is absent, and the same holds for the
            // other parameter lookups below.
            var credential = CredentialManager.GetCredential(command.Parameters.First(p => p.Name.EqualsOrdinalIgnoreCase(Protocol.AccountInfo)).Value as IACNode);
            // This value is passed as the server for both the SACL read and the SACL write.
            string domainController = command.Parameters.First(p => p.Name.EqualsOrdinalIgnoreCase(Protocol.DomainName)).Value.ToString();
            // Only the first child of the Configuration node is applied; further children are
            // ignored.
            var appliedConfiguration = AuditConfigurationConverter.GetAppliedConfiguration((command.Parameters.First(p => p.Name.EqualsOrdinalIgnoreCase(Protocol.Configration)).Value as IACNode).GetChildByIndex(0));
            // appliedAcl supplies the naming context that picks the SACL and the ACE templates to
            // merge into it.
            var appliedAcl = AccessControlListConverter.ConvertAppliedConfiguration(appliedConfiguration);
            // Stays null for Schema or any other context, which ends in the exception below.
            string sddlAcl = null;
            if (appliedAcl.NamingContext == NamingContext.Domain)
            {
                Trace.TraceInformation("NamingContext == NamingContext.Domain");
                sddlAcl = AD_Audit_Functions.GetDomainSacl(domainController, credential);
            }
            else if (appliedAcl.NamingContext == NamingContext.Configuration)
            {
                Trace.TraceInformation("NamingContext == NamingContext.Configuration");
                sddlAcl = AD_Audit_Functions.GetConfigurationSacl(domainController, credential);
            }
            if (sddlAcl != null)
            {
                bool modified = false;
                // sd is the copy that is edited and written back.
                RawSecurityDescriptor sd = new RawSecurityDescriptor(sddlAcl);
                int i;
                ActiveDirectorySecurity ad = new ActiveDirectorySecurity();
                // ad holds only the audit section of the same SDDL and is used only to find the
                // audit rule matching an existing ACE, so its inheritance type can be compared.
                ad.SetSecurityDescriptorSddlForm(sddlAcl, AccessControlSections.Audit);
                foreach (var sysAceTemplate in appliedAcl.SystemAce)
                {
                    // A copy, so the removals below leave the template's own collection untouched.
                    var sysAceMasksToSet = new List<int>(sysAceTemplate.AccessMasks);
                    SecurityIdentifier sid = new SecurityIdentifier(sysAceTemplate.Principal);
                    foreach (KnownAce existingAce in sd.SystemAcl)
                    {
                        // Only plain SystemAudit entries for the same SID are candidates, so
                        // object-specific audit ACEs are never merged into.
                        if (existingAce.AceType == AceType.SystemAudit && sid == existingAce.SecurityIdentifier)
                        {
                            ActiveDirectoryAuditRule correspondingRule = ActiveDirectoryAudit.FindCorrespondingAuditRule(ad, existingAce);
                            // Audit flags need only share one bit: a template with Success and
                            // Failure (3) matches an existing Success (1) ACE, because 3 & 1 = 1.
                            if (correspondingRule != null && correspondingRule.InheritanceType == sysAceTemplate.InheritanceType && (sysAceTemplate.AuditFlags & existingAce.AuditFlags) > 0)
                            {
                                // The loop walks backwards so that RemoveAt does not shift indices
                                // not yet visited; for example, with an existing mask 0x10 and
                                // template masks 0x10 and 0x20, 0x20 is merged first (giving 0x30)
                                // and then 0x10 is dropped as already present.
                                for (i = sysAceMasksToSet.Count - 1; i >= 0; i--)
                                {
                                    // A mask is merged only when none of its bits are already
                                    // present; a mask already fully present is dropped; a mask that
                                    // partly overlaps stays in the list and later gets a new entry.
                                    if ((existingAce.AccessMask & sysAceMasksToSet[i]) == sysAceMasksToSet[i])
                                    {
                                        sysAceMasksToSet.RemoveAt(i);
                                    }
                                    else if ((existingAce.AccessMask & sysAceMasksToSet[i]) == 0)
                                    {
                                        // This changes the ACE held in sd's SACL, which is why
                                        // modified is set even though no entry is added.
                                        existingAce.AccessMask |= sysAceMasksToSet[i];
                                        sysAceMasksToSet.RemoveAt(i);
                                        modified = true;
                                    }
                                }
                            }
                        }
                    }
                    // What is left here are masks that matched no ACE or partly overlapped one.
                    if (sysAceMasksToSet.Any())
                    {
                        // Remaining masks such as 0x10 and 0x20 become a single ACE with mask
                        // 0x30.
                        int totalMask = 0;
                        foreach (int ace in sysAceMasksToSet)
                        {
                            totalMask |= ace;
                        }

                        // Audit flags shifted left by 6 give 0x40 for success and 0x80 for
                        // failure; the inheritance type is mapped to the matching inheritance
                        // flags.
                        CommonAce clearAce = new CommonAce((AceFlags)((int)sysAceTemplate.AuditFlags << 6) | GetInheritanceAceFlags(sysAceTemplate.InheritanceType), AceQualifier.SystemAudit, totalMask, sid, false, new byte[0]);
                        // Using Count as the index appends the new ACE after all existing entries.
                        sd.SystemAcl.InsertAce(sd.SystemAcl.Count, clearAce);
                        modified = true;
                    }
                }
                // When every mask was already present, nothing is written back.
                if (modified)
                {
                    // The write targets the same naming context the SACL was read from.
                    if (appliedAcl.NamingContext == NamingContext.Domain)
                    {
                        Trace.TraceInformation("NamingContext == NamingContext.Domain");
                        AD_Audit_Functions.SetDomainSacl(domainController, credential, sd);
                    }
                    else if (appliedAcl.NamingContext == NamingContext.Configuration)
                    {
                        Trace.TraceInformation("NamingContext == NamingContext.Configuration");
                        AD_Audit_Functions.SetConfigurationSacl(domainController, credential, sd);
                    }
                }
            }
            else
            {
                throw new AuditConfigurationException(Resources.ErrorWriteSacl);
            }
            // The response carries no data, so PreflightAuditResponse adds no child node for it.
            return new DataResponse(null, false);
        }

        /// <summary>
        /// Maps an inheritance type to ACE flags; for example, Descendents gives ContainerInherit |
        /// InheritOnly, so the entry skips the object itself and applies to all descendants.
        /// </summary>
        private static AceFlags GetInheritanceAceFlags(ActiveDirectorySecurityInheritance inheritance)
        {
            switch (inheritance)
            {
                case ActiveDirectorySecurityInheritance.All:
                    return AceFlags.ContainerInherit;
                case ActiveDirectorySecurityInheritance.Descendents:
                    return AceFlags.ContainerInherit | AceFlags.InheritOnly;
                case ActiveDirectorySecurityInheritance.SelfAndChildren:
                    return AceFlags.ContainerInherit | AceFlags.NoPropagateInherit;
                case ActiveDirectorySecurityInheritance.Children:
                    return AceFlags.ContainerInherit | AceFlags.InheritOnly | AceFlags.NoPropagateInherit;
                default:
                    // This also covers ActiveDirectorySecurityInheritance.None, giving an ACE that
                    // applies only to the object itself.
                    return AceFlags.None;
            }
        }
    }
}
