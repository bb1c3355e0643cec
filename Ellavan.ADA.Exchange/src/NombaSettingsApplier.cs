/*
 * Loads non-owner mailbox access settings from the configuration store into an Exchange audit
 * system settings object. The common settings are refreshed first. Then the non-owner fields are
 * reset to off and an empty list, and the audited system node is walked down to the nested
 * notification nodes. The walk stops at the first node that is missing, so anything below a
 * missing node keeps its reset value.
 */
using System;
using System.Linq;

using Ellavan.ADA.Common.ConfigServerHelpers;
using Ellavan.ADA.Common.ScopeAndTarget;
using Ellavan.ADA.Exchange;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.LicenseHelper;


sealed class NombaSettingsApplier
{
    public NombaSettingsApplier(IConfigServer configServer,
                                Guid auditSystemId)
    {
        _configServer = configServer;
        _auditSystemId = auditSystemId;
    }

    // The container workflows (ExchangeInitialContainerWorkflow, ExchSummaryContainerWorkflow) hand
    // only the plan's id; the store is the one ExchangeSettingsProvider reads.
    public NombaSettingsApplier(Guid auditSystemId)
        : this(ConfigServerFactory.GetInstance(), auditSystemId)
    {
    }


    public static readonly Guid AuditedSystemGuid = ExchangeSettings.ExchangAuditedSystemGuid;
    internal void LoadNombaSettings(ExchangeAuditSystemSettings settings)
    {
        new AuditSystemCommonSettingsUpdater(_configServer, AuditedSystemGuid, _auditSystemId)
            .UpdateAuditSystemCommonSettings(settings);

        // Resetting first means settings loaded earlier never keep stale values when nodes are
        // absent, and repeat calls do not duplicate list entries.
        settings.NonOwnerMailboxAccessAuditEnabled = false;
        settings.NombaMailboxOwnersNotificationEnabled = false;
        settings.NombaNotifyOnlySelectedUsers = false;
        settings.NotifyUsersList.Clear();

        var auditedSystemNode = EllavanAuditorNodesProvider.GetAuditedSystemNode(_configServer, _auditSystemId, 
            AuditedSystemGuid);
        var nombaNode = auditedSystemNode.CheckChildByName(ConfigServerNames.NombaNodeName);

        if (nombaNode == null)
            return;

        // A node without the enable attribute counts as disabled.
        settings.NonOwnerMailboxAccessAuditEnabled = nombaNode.GetAttributeBool(ConfigServerNames.NombaEnable, false);

        var mailboxOwnersNotificationNode = nombaNode.CheckChildByName(ConfigServerNames.MailboxOwnersNotificationNodeName);
        if (mailboxOwnersNotificationNode == null)
            return;

        settings.NombaMailboxOwnersNotificationEnabled = mailboxOwnersNotificationNode
            .GetAttributeBool(ConfigServerNames.MailboxOwnersNotificationEnabled);

        settings.NombaNotifyOnlySelectedUsers =
            mailboxOwnersNotificationNode.GetAttributeBool(ConfigServerNames.NotifyOnlySelectedMailboxOwners);

        var nombaNotifyEmailsOnlyNode =
            mailboxOwnersNotificationNode.CheckChildByName(ConfigServerNames.NombaNotifyEmailsOnlyNodeName);

        if (nombaNotifyEmailsOnlyNode == null)
            return;

        // Each child of the emails node is converted to one MailAddressInfo and appended to the
        // just-cleared list.
        settings.NotifyUsersList.AddRange(nombaNotifyEmailsOnlyNode.GetChildrenDict().Values
                                                                       .Select<IACNode, MailAddressInfo>(ContainerConfigurationLoader.ConvertTo));
    }

    readonly IConfigServer _configServer;
    readonly Guid _auditSystemId;
}
