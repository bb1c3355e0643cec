/*
 * Names of the config server nodes and attributes that NombaAuditSystemSettingsUpdater reads.
 * Several attributes share the text "Enable" and are told apart only by the node they are read
 * from.
 */
using System.Net.Mail;

namespace NOMBA.Configuration
{
    class NombaConfigServerNames
    {
        public static readonly string AutoAuditEnable = "AutoAudit";
        public static readonly string NombaNodeName = "NOMBA";
        public static readonly string NombaEnable = "Enable";

        public static readonly string MailboxOwnersNotificationNodeName = "MailboxOwnersNotification";
        /// <summary>
        /// Same text as NombaEnable, but it is read on the MailboxOwnersNotification node rather
        /// than the NOMBA node.
        /// </summary>
        public static readonly string MailboxOwnersNotificationEnabled = "Enable";

        public static readonly string NotifyOnlySelectedMailboxOwners = "NotifyOnlySelectedMailboxOwners";

        public static readonly string NombaNotifyOnlySelectedMailboxOwners = "NotifyOnlySelectedMailboxOwners";
        public static readonly string NombaNotifyEmailsOnlyNodeName = "SelectedMailboxOwners";
        public static readonly string NombaNotifyEmailsEnabledAttrName = "Enable";
        public static readonly string NombaNotifyEmailsValueAttrName = "Value";
    }
}
