/*
 * Extends the common audit-system settings with options for notifying mailbox owners, and provides
 * an updater that fills them from config server nodes. The updater first loads the common
 * audit-system fields. It then walks the NOMBA node, then MailboxOwnersNotification, then
 * SelectedMailboxOwners, returning at the first missing node. Any field below that point keeps the
 * value it already had.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace NOMBA.Configuration
{
    public class NombaAuditSystemSettings : AuditSystemCommonSettings
    {
        private static readonly String ID =
            "{4883BE66-46FF-4C8D-A4A7-AEA2C12F9060}";

        /// <summary>
        /// Parsed once from ID. ConfigurationHelper uses it for the common layer, and the updater
        /// uses it as its system Guid.
        /// </summary>
        public readonly static Guid ExchangeAuditedSystemGuid = new Guid(ID);

        private bool notificateMailboxOwners;
        public bool NotificateMailboxOwners
        {
            get { return notificateMailboxOwners; }
            set { notificateMailboxOwners = value; }
        }


        private bool notifyOnlySelectedMailboxOwners;
        public bool NotifyOnlySelectedMailboxOwners
        {
            get { return notifyOnlySelectedMailboxOwners; }
            set { notifyOnlySelectedMailboxOwners = value; }
        }


        private List<MailAddressInfo> notificationSelectedMailboxOwners;
        public List<MailAddressInfo> NotificationSelectedMailboxOwners
        {
            get { return notificationSelectedMailboxOwners; }
            set { notificationSelectedMailboxOwners = value; }
        }

        private bool detailedMail;
        public bool DetailedMail
        {
            get { return detailedMail; }
            set { detailedMail = value; }
        }

        /// <summary>
        /// Creating the list here means the updater can Clear and AddRange without a null check.
        /// </summary>
        public NombaAuditSystemSettings()
            : base(ExchangeAuditedSystemGuid)
        {
            NotificationSelectedMailboxOwners = new List<MailAddressInfo>();
        }
    }


    class NombaAuditSystemSettingsUpdater
    {
        private readonly Guid scopeGuid;
        private readonly Guid systemSettingsGuid = NombaAuditSystemSettings.ExchangeAuditedSystemGuid;

        private readonly IConfigServer configServer;


        public NombaAuditSystemSettingsUpdater(Guid scope, IConfigServer configserver)
        {
            this.scopeGuid = scope;
            configServer = configserver;
        }

        /// <summary>
        /// The common audit-system updater runs first because DetailedMail and the Enabled merge
        /// below depend on the values it loads.
        /// </summary>
        internal void UpdateSettings(NombaAuditSystemSettings settings)
        {
            var auditSystemCommonSettingsUpdater = new AuditSystemCommonSettingsUpdater(configServer, systemSettingsGuid, scopeGuid);
            auditSystemCommonSettingsUpdater.UpdateAuditSystemCommonSettings(settings);

            // DetailedMail is set to the Agents value that the common updater just loaded.
            settings.DetailedMail = settings.Agents;

            IACNode exchSystemNode = EllavanAuditorNodesProvider.GetAuditedSystemNode(configServer, scopeGuid, systemSettingsGuid);
            IACNode exchNode = exchSystemNode.CheckChildByName(NombaConfigServerNames.NombaNodeName);
            // Without a NOMBA node, Enabled and AutoAudit stay as the common updater left them.
            if (exchNode == null)
                return;
            // The &= lets this node only switch auditing off. For example, common true with node
            // true stays true, while common true with the attribute missing (default false)
            // becomes false.
            settings.Enabled &= exchNode.GetAttributeBool(NombaConfigServerNames.NombaEnable, false);
            // Unlike Enabled, AutoAudit is overwritten outright and defaults to true when the
            // attribute is absent.
            settings.AutoAudit = exchNode.GetAttributeBool(NombaConfigServerNames.AutoAuditEnable, true);

            IACNode notifyMailboxNode = exchNode.CheckChildByName(NombaConfigServerNames.MailboxOwnersNotificationNodeName);
            if (notifyMailboxNode == null)
                return;

            settings.NotificateMailboxOwners = notifyMailboxNode.GetAttributeBool(NombaConfigServerNames.MailboxOwnersNotificationEnabled, false);
            settings.NotifyOnlySelectedMailboxOwners = notifyMailboxNode.GetAttributeBool(NombaConfigServerNames.NotifyOnlySelectedMailboxOwners, false);
           
            IACNode notifyEmailsNode = notifyMailboxNode.CheckChildByName(NombaConfigServerNames.NombaNotifyEmailsOnlyNodeName);
            if (notifyEmailsNode == null)
                return;

            // Clearing before AddRange keeps repeated updates from piling up duplicates. Each
            // child node of SelectedMailboxOwners becomes one MailAddressInfo through
            // ContainerConfigurationLoader.ConvertTo.
            settings.NotificationSelectedMailboxOwners.Clear();
            settings.NotificationSelectedMailboxOwners.AddRange(notifyEmailsNode.GetChildrenDict().Values
                .Select<IACNode, MailAddressInfo>(ContainerConfigurationLoader.ConvertTo));
        }
    }
}
