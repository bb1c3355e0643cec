/*
 * Converts between audit configurations, which are lists of named string-valued settings, and the
 * access control list model of system audit entries. Two converters read each configuration entry
 * into a SystemAce; they differ in where the principal comes from and in how access masks are
 * encoded. A third method builds an old/new pair of single-entry configurations from the first
 * entry of a source configuration and a live audit ace. In that pair, each access mask value
 * becomes its own setting whose value says whether the mask applies. Naming context types are
 * resolved through a fixed, case-insensitive lookup table.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Ellavan.Common.Services;

namespace Ellavan.ADA.PreflightAudit
{
    internal static class AccessControlListConverter
    {
        /// <summary>
        /// Fixed lookup that nothing fills at run time; the plain and DNS forms of the domain and
        /// configuration types map to the same context, and keys match ignoring case.
        /// </summary>
        private static readonly Dictionary<string, NamingContext> _namingContextCache = new Dictionary<string, NamingContext>(StringComparer.OrdinalIgnoreCase)
        {
            {Constants.TypeDomain, NamingContext.Domain},
            {Constants.TypeDomainDns, NamingContext.Domain},
            {Constants.TypeConfiguration, NamingContext.Configuration},
            {Constants.TypeConfigurationDns, NamingContext.Configuration},
            {Constants.TypeSchema, NamingContext.Schema}
        };

        /// <summary>
        /// Throws ArgumentException for any type outside the table, so every converter below fails
        /// before building any entry when the configuration type is unknown.
        /// </summary>
        private static NamingContext GetNamingContext(string type)
        {
            NamingContext namingContext;
            if (_namingContextCache.TryGetValue(type, out namingContext))
            {
                return namingContext;
            }
            throw new ArgumentException("Naming context type '" + type + "' is unidentified");
        }

        /// <summary>
        /// Maps a Windows ace's inheritance and propagation flags onto the directory inheritance
        /// enum. For example, ContainerInherit with InheritOnly and no NoPropagateInherit gives
        /// Descendents, and adding NoPropagateInherit gives Children.
        /// </summary>
        private static ActiveDirectorySecurityInheritance GetInheritanceType(KnownAce knownAce)
        {
            // No inheritance flags means the ace applies only to the object itself, whatever its
            // propagation flags say.
            if (knownAce.InheritanceFlags == InheritanceFlags.None)
            {
                return ActiveDirectorySecurityInheritance.None;
            }
            bool inheritOnly = (knownAce.PropagationFlags & PropagationFlags.InheritOnly) != 0;
            // NoPropagateInherit limits the ace to one level below the object: with InheritOnly it
            // covers only the immediate children, and without it the object and its children.
            if ((knownAce.PropagationFlags & PropagationFlags.NoPropagateInherit) != 0)
            {
                return inheritOnly ? ActiveDirectorySecurityInheritance.Children : ActiveDirectorySecurityInheritance.SelfAndChildren;
            }
            return inheritOnly ? ActiveDirectorySecurityInheritance.Descendents : ActiveDirectorySecurityInheritance.All;
        }

        /// <summary>
        /// Reads the form written by GetOldAuditConfiguration and GetNewAuditConfiguration, where
        /// the principal comes from the SID setting and each mask is encoded in a setting's name.
        /// One SystemAce is made per entry, and a repeated setting name overwrites earlier values.
        /// First throws when a matched setting has no values.
        /// </summary>
        internal static AccessControlList ConvertAppliedConfiguration(AuditConfiguration auditConfiguration)
        {
            var acl = new AccessControlList { NamingContext = GetNamingContext(auditConfiguration.Type) };
            foreach (var entry in auditConfiguration.Entries)
            {
                var systemAce = new SystemAce();
                foreach (AuditSetting setting in entry.Settings)
                {
                    if (setting.Name.EqualsOrdinalIgnoreCase(Constants.SidPropertyName))
                    {
                        systemAce.Principal = setting.Values.First();
                    }
                    else if (setting.Name.EqualsOrdinalIgnoreCase(Constants.AuditFlagsPropertyName))
                    {
                        // Enum.Parse accepts names or numeric strings, so the integers written by
                        // GetNewAuditConfiguration parse back; unrecognised names throw
                        // ArgumentException.
                        systemAce.AuditFlags = (AuditFlags)Enum.Parse(typeof(AuditFlags), setting.Values.First());
                    }
                    else if (setting.Name.EqualsOrdinalIgnoreCase(Constants.InheritanceTypePropertyName))
                    {
                        systemAce.InheritanceType = (ActiveDirectorySecurityInheritance)Enum.Parse(typeof(ActiveDirectorySecurityInheritance), setting.Values.First());
                    }
                    else if (setting.Name.IndexOf(Constants.AccessMaskPropertyRegPart, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        foreach (var value in setting.Values)
                        {
                            // Only masks marked as applied are kept; a setting whose value is the
                            // not-applied marker adds nothing.
                            if (value == ADVANCED_POLICIES.INCLUDE_SACL_APPLY)
                            {
                                // The mask number is whatever remains of the name once the mask
                                // part is removed, so the mask part followed by 16 yields 16;
                                // leftover non-numeric text makes ToInt32 throw FormatException.
                                systemAce.AccessMasks.Add(System.Convert.ToInt32(setting.Name.Replace(Constants.AccessMaskPropertyRegPart, string.Empty)));
                            }
                        }
                    }
                }
                acl.SystemAce.Add(systemAce);
            }
            return acl;
        }

        /// <summary>
        /// Reads the stored form instead. Here the principal comes from the principal setting, and
        /// one setting named exactly after the mask part holds every mask as a separate value.
        /// </summary>
        internal static AccessControlList Convert(AuditConfiguration auditConfiguration)
        {
            var acl = new AccessControlList { NamingContext = GetNamingContext(auditConfiguration.Type) };
            foreach (var entry in auditConfiguration.Entries)
            {
                var systemAce = new SystemAce();
                foreach (AuditSetting setting in entry.Settings)
                {
                    if (setting.Name.EqualsOrdinalIgnoreCase(Constants.PrincipalPropertyName))
                    {
                        systemAce.Principal = setting.Values.First();
                    }
                    else if (setting.Name.EqualsOrdinalIgnoreCase(Constants.AuditFlagsPropertyName))
                    {
                        systemAce.AuditFlags = (AuditFlags)Enum.Parse(typeof(AuditFlags), setting.Values.First());
                    }
                    else if (setting.Name.EqualsOrdinalIgnoreCase(Constants.InheritanceTypePropertyName))
                    {
                        systemAce.InheritanceType = (ActiveDirectorySecurityInheritance)Enum.Parse(typeof(ActiveDirectorySecurityInheritance), setting.Values.First());
                    }
                    else if (setting.Name.EqualsOrdinalIgnoreCase(Constants.AccessMaskPropertyRegPart))
                    {
                        foreach (var value in setting.Values)
                        {
                            // Each value is one decimal mask, so values 16 and 32 add two masks
                            // rather than their sum.
                            systemAce.AccessMasks.Add(System.Convert.ToInt32(value));
                        }
                    }
                }
                acl.SystemAce.Add(systemAce);
            }
            return acl;
        }

        /// <summary>
        /// Returns the old form first and the new form second. Both read only the first entry of
        /// the source, so an empty entry list makes First throw InvalidOperationException.
        /// </summary>
        internal static Tuple<AuditConfiguration, AuditConfiguration> Convert(string account, SecurityIdentifier securityIdentifier, KnownAce knownAce, AuditConfiguration oldConfiguration)
        {
            AuditConfiguration oldAuditConfiguration = GetOldAuditConfiguration(account, securityIdentifier, oldConfiguration);
            AuditConfiguration newAuditConfiguration = GetNewAuditConfiguration(account, securityIdentifier, knownAce, oldConfiguration);
         
             return(new Tuple<AuditConfiguration,AuditConfiguration>(oldAuditConfiguration,newAuditConfiguration));
        }

        /// <summary>
        /// Builds the baseline side of the pair, in which every mask from the source is marked as
        /// applied whatever the live ace holds.
        /// </summary>
        private static AuditConfiguration GetOldAuditConfiguration(string account, SecurityIdentifier securityIdentifier, AuditConfiguration oldAuditConfiguration)
        {
            var newAuditConfiguration = new AuditConfiguration(oldAuditConfiguration.Type);

            var newAuditEntry = new AuditEntry();
            newAuditConfiguration.Entries.Add(newAuditEntry);

            // Settings keep the source's order, so this result and the one from
            // GetNewAuditConfiguration have the same names in the same order, ending with
            // principal and SID.
            foreach (var setting in oldAuditConfiguration.Entries.First().Settings)
            {
                // The source principal is dropped here and replaced below by the account passed
                // in.
                if (!setting.Name.Equals(Constants.PrincipalPropertyName, StringComparison.OrdinalIgnoreCase))
                {
                    if (setting.Name.Equals(Constants.AccessMaskPropertyRegPart, StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (string value in setting.Values)
                        {
                            // Each mask value becomes its own setting named after it, so a source
                            // value 48 gives a setting named with the mask part followed by 48.
                            var result = new AuditSetting(Constants.AccessMaskPropertyRegPart + value);
                            newAuditEntry.Settings.Add(result);
                            result.Values.Add(ADVANCED_POLICIES.INCLUDE_SACL_APPLY);
                        }
                    }
                    else
                    {
                        var newAuditSetting = new AuditSetting(setting.Name);
                        // Other settings are copied value by value into a new setting, leaving the
                        // source configuration unchanged.
                        newAuditSetting.Values.AddRange(setting.Values);
                        newAuditEntry.Settings.Add(newAuditSetting);
                    }
                }
            }

            // Principal and SID are appended after all copied settings.
            var principalSetting = new AuditSetting(Constants.PrincipalPropertyName);
            principalSetting.Values.Add(account);
            newAuditEntry.Settings.Add(principalSetting);

            var securityIdentifierSetting = new AuditSetting(Constants.SidPropertyName);
            securityIdentifierSetting.Values.Add(securityIdentifier.Value);
            newAuditEntry.Settings.Add(securityIdentifierSetting);

            return newAuditConfiguration;
        }

        /// <summary>
        /// Builds the live side of the pair from the ace found on the object. With a null ace,
        /// every setting it produces other than principal and SID carries the not-applied marker.
        /// </summary>
        private static AuditConfiguration GetNewAuditConfiguration(string account, SecurityIdentifier securityIdentifier, KnownAce knownAce, AuditConfiguration oldAuditConfiguration)
        {
            var newAuditConfiguration = new AuditConfiguration(oldAuditConfiguration.Type);

            var newAuditEntry = new AuditEntry();
            newAuditConfiguration.Entries.Add(newAuditEntry);

            foreach (var setting in oldAuditConfiguration.Entries.First().Settings)
            {
                if (setting.Name.Equals(Constants.PrincipalPropertyName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (setting.Name.Equals(Constants.AccessMaskPropertyRegPart, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (string accessMask in setting.Values)
                    {
                        var accessMaskSetting = new AuditSetting(Constants.AccessMaskPropertyRegPart + accessMask);
                        newAuditEntry.Settings.Add(accessMaskSetting);

                        var accessMaskInt = System.Convert.ToInt32(accessMask);
                        // A mask applies when it shares any bit with the ace's mask. For example,
                        // mask 48 against ace mask 16 gives 16, so it applies; against ace mask 4
                        // it gives 0, so it does not.
                        accessMaskSetting.Values.Add(knownAce != null && (accessMaskInt & knownAce.AccessMask) != 0
                            ? ADVANCED_POLICIES.INCLUDE_SACL_APPLY
                            : ADVANCED_POLICIES.INCLUDE_SACL_NOAPPLY);
                    }
                    // Skips the generic copy below, which would otherwise add a second setting
                    // named after the mask part with the not-applied marker.
                    continue;
                }
                var newSetting = new AuditSetting(setting.Name);
                newAuditEntry.Settings.Add(newSetting);

                if (setting.Name.Equals(Constants.AuditFlagsPropertyName, StringComparison.OrdinalIgnoreCase))
                {
                    // Written as the enum's integer, so Success with Failure becomes 3, which
                    // Enum.Parse in the converters above reads back.
                    newSetting.Values.Add(knownAce != null ? ((int)knownAce.AuditFlags).ToString() : ADVANCED_POLICIES.INCLUDE_SACL_NOAPPLY);
                }
                else if (setting.Name.Equals(Constants.InheritanceTypePropertyName, StringComparison.OrdinalIgnoreCase))
                {
                    // Also written as an integer, so All becomes 1.
                    newSetting.Values.Add(knownAce != null ? ((int)GetInheritanceType(knownAce)).ToString() : ADVANCED_POLICIES.INCLUDE_SACL_NOAPPLY);
                }
                else
                {
                    // Any other copied setting name gets the not-applied marker instead of its
                    // source values.
                    newSetting.Values.Add(ADVANCED_POLICIES.INCLUDE_SACL_NOAPPLY);
                }
            }

            var principalSetting = new AuditSetting(Constants.PrincipalPropertyName);
            principalSetting.Values.Add(account);
            newAuditEntry.Settings.Add(principalSetting);

            var securityIdentifierSetting = new AuditSetting(Constants.SidPropertyName);
            securityIdentifierSetting.Values.Add(securityIdentifier.Value);
            newAuditEntry.Settings.Add(securityIdentifierSetting);

            return newAuditConfiguration;
        }
    }
}
