/*
 * Turns PowerShell mailbox permission results into MailboxPermission models by reading each
 * attribute by name and mapping the AccessRights text onto the MailboxAccessRight enum. Parse is
 * lazy: the Select runs only when the result is enumerated, so an unknown right throws at that
 * point rather than when Parse is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Ellavan.Common.Powershell.Extensions;
using Ellavan.O365.MailboxPermissions.Models;

namespace Ellavan.O365.MailboxPermissions.Parsers
{
    public class ExchangeOnlineModuleMailboxPermissionParser : IMailboxPermissionParser
    {
        /// <summary>
        /// Splitting on both commas and spaces makes "FullAccess, ReadPermission" yield two rights.
        /// </summary>
        private static readonly char[] SplitChars = { ',', ' ' };

        public IEnumerable<MailboxPermission> Parse(IEnumerable<PSObject> psObjects)
        {
            if (psObjects == null) throw new ArgumentNullException(nameof(psObjects));
            // Each AccessRights entry may hold several rights, and they are flattened into one
            // array. If GetArrAttribute yields null, AccessRights stays null. Deny is read as a
            // SwitchParameter and cast to bool.
            return psObjects.Select(
                r => new MailboxPermission
                {
                    IsOwner = r.GetAttribute<bool>("IsOwner"),
                    MailboxIdentity = r.GetAttribute("MailboxIdentity"), User = r.GetAttribute("User"), UserSid = r.GetAttribute("User.Sid"),
                    AccessRights = r.GetArrAttribute("AccessRights")?.SelectMany(SplitValues).Select(GetRight).ToArray(), Deny = (bool)r.GetAttribute<SwitchParameter>("Deny"),
                    InheritanceType = r.GetAttribute("InheritanceType"), IsInherited = r.GetAttribute<bool>("IsInherited")
                });
        }

        private static MailboxAccessRight GetRight(string right)
        {
            switch (right)
            {
                case "ChangeOwner": return MailboxAccessRight.ChangeOwner;
                case "ChangePermission": return MailboxAccessRight.ChangePermission;
                case "DeleteItem": return MailboxAccessRight.DeleteItem;
                case "ExternalAccount": return MailboxAccessRight.ExternalAccount;
                case "FullAccess": return MailboxAccessRight.FullAccess;
                case "ReadPermission": return MailboxAccessRight.ReadPermission;
                // Matching is case-sensitive, and any unlisted text throws, which ends the
                // enumeration.
                default: throw new ArgumentException(@"Error retrieving right: " + right, nameof(right));
            }
        }

        internal static string[] SplitValues(string str)
        {
            // The comma and space in ", " leave an empty piece between them, and that piece is
            // dropped.
            return str.Split(SplitChars, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
