/*
 * Resolves a GUID to a name from an in-memory Exchange Online snapshot, without any PowerShell
 * call. It tries mailboxes, then groups, then unified group mailboxes, then security principals.
 * The first source whose object has any usable string wins. A found object without usable strings
 * lets the search go on to the next source, and false is returned only after all four fail.
 */
namespace Ellavan.O365.ExchangeOnline.ResolveGuid
{
    using System;
    using Ellavan.O365.AzureAd.ManagementApi.Converter.ResolveGuid;
    using Ellavan.O365.MailboxPermissions.Snapshot;

    internal class SnapshotGuidResolver : IGuidMemberResolver
    {
        private readonly IExchangeOnlineSnapshot snapshot;

        internal SnapshotGuidResolver(IExchangeOnlineSnapshot snapshot)
        {
            this.snapshot = snapshot;
        }

        public Boolean TryResolveGuid(Guid guid, out String name)
        {
            name = null;

            var mailbox = this.snapshot.Mailboxes.FindByObjectId(guid);
            if (mailbox != null)
            {
                // Each || chain stops at the first non-empty value, so DisplayName is preferred
                // over Name and Name over Identity. Each later attempt resets the shared out
                // variable to null before testing.
                var owner_ok = TryGetStringProperty(mailbox.Info.OwnerUPN, out var ownerUpn) || TryGetStringProperty(mailbox.Info.PrimarySmtpAddress, out ownerUpn);
                var objName_ok = TryGetStringProperty(mailbox.Info.DisplayName, out var objectName) || TryGetStringProperty(mailbox.Info.Name, out objectName) || TryGetStringProperty(mailbox.Identity, out objectName);

                if (TryResolveNameAccount(owner_ok, objName_ok, ownerUpn, objectName, out name))
                {
                    return true;
                }
            }
            // Groups use PrimarySmtpAddress in place of the owner UPN, with the same DisplayName,
            // Name, Identity fallback for the name.
            var group = this.snapshot.GroupObjects.FindByObjectId(guid);
            if (group != null)
            {
                var primary_sentOk = TryGetStringProperty(group.Info.PrimarySmtpAddress, out var PrimarySmtpAddress);
                var groupName_ok = TryGetStringProperty(group.Info.DisplayName, out var groupName) || TryGetStringProperty(group.Info.Name, out groupName) || TryGetStringProperty(group.Identity, out groupName);

                if (TryResolveNameAccount(primary_sentOk, groupName_ok, PrimarySmtpAddress, groupName, out name))
                {
                    return true;
                }
            }
            // Unified groups are looked up by identity rather than by object id, and only their
            // Mailbox is read. A missing group or mailbox skips this step.
            var unifGroupMailbox = this.snapshot.UnifiedGroups.FindByIdentity(guid)?.Mailbox;
            if (unifGroupMailbox != null)
            {
                var primary_sentOk = TryGetStringProperty(unifGroupMailbox.Info.PrimarySmtpAddress, out var PrimarySmtpAddress);
                var groupName_ok = TryGetStringProperty(unifGroupMailbox.Info.DisplayName, out var groupName) || TryGetStringProperty(unifGroupMailbox.Info.Name, out groupName) || TryGetStringProperty(unifGroupMailbox.Identity, out groupName);

                if (TryResolveNameAccount(primary_sentOk, groupName_ok, PrimarySmtpAddress, groupName, out name))
                {
                    return true;
                }
            }

            // Security principals use a Try-style lookup, and UserPrincipalName takes the place of
            // the owner UPN.
            var hasSecurityPrincipal = this.snapshot.SecurityPrincipals.FindByObjectId(guid, out var securityPrincipal);
            if (hasSecurityPrincipal)
            {
                var UPN_ok = TryGetStringProperty(securityPrincipal.UserPrincipalName, out var upn);
                var objectName_ok = TryGetStringProperty(securityPrincipal.DisplayName, out var objectName) || TryGetStringProperty(securityPrincipal.Name, out objectName) || TryGetStringProperty(securityPrincipal.Identity, out objectName);

                if (TryResolveNameAccount(UPN_ok, objectName_ok, upn, objectName, out name))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True tells the caller to stop searching. With neither flag set, res is null and the next
        /// source is tried.
        /// </summary>
        private Boolean TryResolveNameAccount(Boolean isNameOk, Boolean isAccountOk, String name, String account, out String res)
        {
            if (isNameOk || isAccountOk)
            {
                res = ResolveGuidFormatter.FormatResolvedGuid(name, account);
                return true;
            }
            res = null;
            return false;
        }


        /// <summary>
        /// Empty strings are treated as missing, exactly like null.
        /// </summary>
        internal static Boolean TryGetStringProperty(String value, out String result)
        {
            result = null;
            if (!String.IsNullOrEmpty(value))
            {
                result = value;
                return true;
            }

            return false;
        }

    }
}
