/*
 * Builds IMailboxEnumerator instances that list Exchange recipients through PowerShell cmdlets.
 * Each public method fixes a cmdlet and its filter parameters, and every path ends in the private
 * overload that constructs a MailboxEnumerator from the parser, result size, cmdlet name,
 * parameter list and a type string. Overloads without a parser supply a new
 * SerializationDataPsMailboxParser and otherwise match their parser-taking counterparts.
 * resultSize defaults to 200 throughout.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;
using Ellavan.Common.Powershell;
using Ellavan.O365.MailboxAuditLog;

namespace Ellavan.ADA.ExchangeServer
{
    public class MailboxEnumeratorFactory
    {
        /// <summary>
        /// The factory methods pass string literals equal to these names rather than the constants,
        /// so editing a constant doesn't change which cmdlet they run.
        /// </summary>
        public const string MailboxCmdletName = "Get-Mailbox";

        public const string DistributionGroupMailboxCmdletName = "Get-DistributionGroup";

        public const string DynamicDistributionGroupMailboxCmdletName = "Get-DynamicDistributionGroup";

        public const string GetUserCmdletName = "Get-User";

        /// <summary>
        /// The expression body builds a new array on every read, so one caller changing its array
        /// affects no other caller. These five values become the RecipientTypeDetails filter used
        /// by CreateMailboxEnumerator.
        /// </summary>
        public static string[] SupportedMailboxTypes => new string[5] { "UserMailbox", "RoomMailbox", "EquipmentMailbox", "SharedMailbox", "LinkedMailbox" };

        public static IMailboxEnumerator CreateUnifiedGroupMailboxEnumerator(uint resultSize = 200u)
        {
            return CreateUnifiedGroupMailboxEnumerator(new SerializationDataPsMailboxParser(), resultSize);
        }

        public static IMailboxEnumerator CreateUnifiedGroupMailboxEnumerator(IPsMailboxParser parser, uint resultSize = 200u)
        {
            // Runs Get-Mailbox with the GroupMailbox parameter set to true instead of a
            // RecipientTypeDetails filter.
            return CreateMailboxEnumerator(parser, new PowershellCommandParameter("GroupMailbox", true), "Get-Mailbox", "GroupMailbox", resultSize);
        }

        public static IMailboxEnumerator CreateMailboxEnumerator(uint resultSize = 200u)
        {
            return CreateMailboxEnumerator(new SerializationDataPsMailboxParser(), resultSize);
        }

        public static IMailboxEnumerator CreateMailboxEnumerator(IPsMailboxParser parser, uint resultSize = 200u)
        {
            // Regular mailboxes are selected by passing all five SupportedMailboxTypes as the
            // RecipientTypeDetails value on Get-Mailbox.
            return CreateMailboxEnumerator(parser, new PowershellCommandParameter("RecipientTypeDetails", SupportedMailboxTypes), "Get-Mailbox", "GroupMailbox", resultSize);
        }

        public static IMailboxEnumerator CreateMailSecurityAndDistributionGroupEnumerator(uint resultSize = 200u)
        {
            string[] types = new string[2] { "MailUniversalSecurityGroup", "MailUniversalDistributionGroup" };
            return CreateGetDistributionGroupEnumerator(types, resultSize);
        }

        public static IMailboxEnumerator CreateMailSecurityAndDistributionGroupEnumerator(IPsMailboxParser parser, uint resultSize = 200u)
        {
            string[] types = new string[2] { "MailUniversalSecurityGroup", "MailUniversalDistributionGroup" };
            return CreateGetDistributionGroupEnumerator(parser, types, resultSize);
        }

        public static IMailboxEnumerator CreateMailSecurityGroupEnumerator(uint resultSize = 200u)
        {
            string[] types = new string[1] { "MailUniversalSecurityGroup" };
            return CreateGetDistributionGroupEnumerator(types, resultSize);
        }

        public static IMailboxEnumerator CreateMailSecurityGroupEnumerator(IPsMailboxParser parser, uint resultSize = 200u)
        {
            string[] types = new string[1] { "MailUniversalSecurityGroup" };
            return CreateGetDistributionGroupEnumerator(parser, types, resultSize);
        }

        public static IMailboxEnumerator CreateDistributionGroupEnumerator(uint resultSize = 200u)
        {
            string[] types = new string[1] { "MailUniversalDistributionGroup" };
            return CreateGetDistributionGroupEnumerator(types, resultSize);
        }

        public static IMailboxEnumerator CreateDistributionGroupEnumerator(IPsMailboxParser parser, uint resultSize = 200u)
        {
            string[] types = new string[1] { "MailUniversalDistributionGroup" };
            return CreateGetDistributionGroupEnumerator(parser, types, resultSize);
        }

        public static IMailboxEnumerator CreateGetDistributionGroupEnumerator(string[] types, uint resultSize = 200u)
        {
            return CreateGetDistributionGroupEnumerator(new SerializationDataPsMailboxParser(), types, resultSize);
        }

        /// <summary>
        /// Shared by the three group enumerators, which differ only in the types passed to
        /// RecipientTypeDetails on Get-DistributionGroup: security groups, distribution groups, or
        /// both.
        /// </summary>
        public static IMailboxEnumerator CreateGetDistributionGroupEnumerator(IPsMailboxParser parser, string[] types, uint resultSize = 200u)
        {
            return CreateMailboxEnumerator(parser, new PowershellCommandParameter("RecipientTypeDetails", types), "Get-DistributionGroup", "GroupMailbox", resultSize);
        }

        public static IMailboxEnumerator CreateDynamicDistributionGroupMailboxEnumerator(uint resultSize = 200u)
        {
            return CreateDynamicDistributionGroupMailboxEnumerator(new SerializationDataPsMailboxParser(), resultSize);
        }

        public static IMailboxEnumerator CreateDynamicDistributionGroupMailboxEnumerator(IPsMailboxParser parser, uint resultSize = 200u)
        {
            // Passes an empty parameter list, so Get-DynamicDistributionGroup gets no filter
            // parameter from this factory.
            return CreateMailboxEnumerator(parser, Array.Empty<PowershellCommandParameter>(), "Get-DynamicDistributionGroup", "GroupMailbox", resultSize);
        }

        public static IMailboxEnumerator CreateMailUsersEnumerator(uint resultSize = 200u)
        {
            return CreateMailUsersEnumerator(new SerializationDataPsMailboxParser(), resultSize);
        }

        public static IMailboxEnumerator CreateMailUsersEnumerator(IPsMailboxParser parser, uint resultSize = 200u)
        {
            // Filters Get-User to four recipient types. One of them, MailUniversalSecurityGroup,
            // is also requested by the security group enumerators.
            return CreateMailboxEnumerator(parser, new PowershellCommandParameter("RecipientTypeDetails", new string[4] { "MailUser", "MailForestUser", "MailNonUniversalGroup", "MailUniversalSecurityGroup" }), "Get-User", "GroupMailbox", resultSize);
        }

        /// <summary>
        /// Wraps a single parameter in a one-element array so every path reaches the same
        /// constructor call.
        /// </summary>
        private static IMailboxEnumerator CreateMailboxEnumerator(IPsMailboxParser parser, PowershellCommandParameter command, string cmdlet, string type, uint resultSize)
        {
            return CreateMailboxEnumerator(parser, new PowershellCommandParameter[1] { command }, cmdlet, type, resultSize);
        }

        private static IMailboxEnumerator CreateMailboxEnumerator(IPsMailboxParser parser, IEnumerable<PowershellCommandParameter> commands, string cmdlet, string type, uint resultSize)
        {
            // Every public path passes the same type string, GroupMailbox, whatever cmdlet it
            // uses.
            return new MailboxEnumerator(parser, resultSize, cmdlet, commands, type);
        }
    }
}
