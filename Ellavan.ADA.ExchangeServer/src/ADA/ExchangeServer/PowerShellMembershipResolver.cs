/*
 * Resolves the members of an Exchange group by running a PowerShell command chosen by the group's
 * object type and turning each returned row into a security principal. Two static tables drive
 * this: one maps group type names to command builders, and the other maps each row's object class
 * to a factory that builds either a plain principal or a Group. CheckGroup reports whether a group
 * type has a command builder. Resolve runs that command, passes every raw row to the optional
 * handler and collects the principals whose class it recognizes.
 */
namespace Ellavan.ADA.ExchangeServer
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Management.Automation;
    using Ellavan.ADA.ActiveDirectory.Services;
    using Ellavan.ADA.ExchangeServer.CommandExecution;
    using Ellavan.Common.Powershell;
    using Ellavan.Common.Powershell.Extensions;

    public class PowershellMembershipResolver : IMembershipResolver
    {
        /// <summary>
        /// Connection passed to the command builder on every Resolve call; the resolver keeps no
        /// other state between calls.
        /// </summary>
        private readonly IPowershellConnection connection;

        /// <summary>
        /// Optional callback that Resolve invokes with every row, including rows whose object class
        /// has no principal factory.
        /// </summary>
        private readonly Action<PSObject> rowHandler;

        /// <summary>
        /// Keys are enum member names; for example, RecipientTypeDetails.RoleGroup.ToString() gives
        /// "RoleGroup". Lookups here use the default case-sensitive comparer, so the group's
        /// ObjectType must match that casing exactly.
        /// </summary>
        private static readonly Dictionary<string, Func<IPowershellConnection, Guid, IPowershellCommand>> commandSelectors = new Dictionary<string, Func<IPowershellConnection, Guid, IPowershellCommand>>
        {
            [RecipientTypeDetails.RoleGroup.ToString()] = RoleGroupCreatorFactory.GetRoleGroupMembership,
            [RecipientTypeDetails.MailUniversalSecurityGroup.ToString()] = GuidCommandBuilder.CreateGuidCommand,
            [RecipientTypeDetails.MailUniversalDistributionGroup.ToString()] = GuidCommandBuilder.CreateGuidCommand,
        };

        /// <summary>
        /// Holds the same keys as commandSelectors but compares them ignoring case, so
        /// CheckGroupType accepts "rolegroup". For that string TryPrepareCommand finds no builder,
        /// and Resolve then returns an empty collection.
        /// </summary>
        private static readonly HashSet<string> canCreateCommandGroupTypes = new HashSet<string>(commandSelectors.Keys, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Keyed by the row's objectClass value. Member-like classes map to CreateGroupMember and
        /// group-like classes map to CreateGroup; a row with any other class produces no principal.
        /// </summary>
        private static readonly Dictionary<string, Func<PSObject, SecurityPrincipal>> principalCreators =
            new Dictionary<string, Func<PSObject, SecurityPrincipal>>
        {
            [PowershellAttribute.Member] = CreateGroupMember,
            [PowershellAttribute.Recipient] = CreateGroupMember,
            [PowershellAttribute.MailUser] = CreateGroupMember,
            [PowershellAttribute.Mailbox] = CreateGroupMember,
            [PowershellAttribute.MailPublicFolder] = CreateGroupMember,
            [PowershellAttribute.User] = CreateGroupMember,
            [PowershellAttribute.UserMailbox] = CreateGroupMember,
            [PowershellAttribute.MailDistributionGroup] = CreateGroupMember,

            [PowershellAttribute.Group] = CreateGroup,
            [PowershellAttribute.UniversalSecurityGroup] = CreateGroup,
            [PowershellAttribute.MailUniversalSecurityGroup] = CreateGroup,
            [PowershellAttribute.MailUniversalDistributionGroup] = CreateGroup,
            [PowershellAttribute.RoleGroup] = CreateGroup,
            [PowershellAttribute.DistributionGroup] = CreateGroup,
        };

        /// <summary>
        /// Prepares resolver with membership output processing function
        /// </summary>
        /// <param name="connection"><see cref="IPowershellConnection"/> to perform commands and get related information</param>
        /// <param name="handler">Function to process the data received from Powershell</param>
        public PowershellMembershipResolver(IPowershellConnection connection, Action<PSObject> handler)
        {
            this.connection = connection;
            this.rowHandler = handler;
        }

        /// <inheritdoc/>
        public bool CheckGroup(Group group)
        {
            return CheckGroupType(group.ObjectType);
        }

        public static bool CheckGroupType(string recipientTypeDetails)
        {
            return canCreateCommandGroupTypes.Contains(recipientTypeDetails);
        }

        /// <inheritdoc/>
        public IEnumerable<SecurityPrincipal> Resolve(Group group)
        {
            PSObject row;
            Collection<SecurityPrincipal> principals = new Collection<SecurityPrincipal>();

            // An unsupported group type yields an empty collection rather than null, so the result
            // can be enumerated without a null check.
            if (!TryPrepareCommand(group.ObjectType, group.Guid, this.connection, out IPowershellCommand command))
            {
                return principals;
            }

            foreach (PSObject psObject in command.Execute())
            {
                row = psObject;
                // The handler runs before the class lookup, so it sees every row the command
                // returns.
                rowHandler?.Invoke(row);

                string attribute = row.GetAttribute(PowershellAttribute.ObjectClass);
                if (principalCreators.TryGetValue(attribute, out Func<PSObject, SecurityPrincipal> creator))
                {
                    principals.Add(creator(row));
                }
            }

            return principals;
        }

        private static bool TryPrepareCommand(string objectType, Guid guid, IPowershellConnection connection, out IPowershellCommand command)
        {
            // The builder receives the connection and the group's GUID; it only builds the
            // command, and the command runs when Resolve enumerates Execute().
            if (commandSelectors.TryGetValue(objectType, out Func<IPowershellConnection, Guid, IPowershellCommand> commandSelector))
            {
                command = commandSelector(connection, guid);
                return true;
            }

            command = null;
            return false;
        }

        private static SecurityPrincipal CreateGroupMember(PSObject psRow)
        {
            var principal = new SecurityPrincipal();
            SetPrincipalProperties(psRow, principal);
            return principal;
        }

        private static SecurityPrincipal CreateGroup(PSObject psRow)
        {
            // Building a Group rather than a plain SecurityPrincipal lets a resolved member be
            // recognized as a group by its runtime type.
            var principal = new Group();
            SetPrincipalProperties(psRow, principal);
            return principal;
        }
        
        private static SecurityPrincipal CreateRoleGroup(PSObject psRow)
        {
            var principal = new SecurityPrincipal();
            SetPrincipalProperties(psRow, principal);
            principal.ObjectType = principal.ObjectType.Replace("ad$role", string.Empty);
            return principal;
        }

        private static void SetPrincipalProperties(PSObject psRow, SecurityPrincipal principal)
        {
            // This is the same objectClass attribute that Resolve uses as the principalCreators
            // key.
            principal.ObjectType = psRow.GetAttribute(PowershellAttribute.ObjectClass);
            principal.Guid = psRow.GetAttribute<Guid>(PowershellAttribute.Guid);
            string samAccountName = psRow.GetAttribute(PowershellAttribute.SamAccountName);
            // The SAM account name is stored in the Properties bag under the attribute name, not
            // in a dedicated field.
            principal.Properties.Add(PowershellAttribute.SamAccountName, samAccountName);
            principal.Name = psRow.GetAttribute(PowershellAttribute.Name);
        }
    }
}
