/*
 * Fills Nomba settings from the configuration server: common audit system settings first, then the
 * Nomba node attributes, the owner notification flags and the list of selected owners. A missing
 * node ends the update early and leaves later fields as they were, except a missing Nomba node,
 * which forces Enabled to false.
 */
namespace Ellavan.O365.MailboxAudit.ConfigurationServerHelpers
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using Ellavan.AuditCore;
  using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
  using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

  using Resources = Ellavan.O365.ExchangeOnlineResources.CollectorResources;

  public class NombaOnlineAuditSystemUpdater
  {
    /// <summary>
    /// Parsed from a resource string when the type initializes; an invalid string makes type
    /// initialization fail.
    /// </summary>
    public static readonly Guid ExchangeOnlineAuditedSystemGuid = new Guid(Resources.AuditedSystemGuidString);
    private readonly Guid auditedContainerGuid;

    public NombaOnlineAuditSystemUpdater(Guid containerGuid)
    {
      this.auditedContainerGuid = containerGuid;
    }

    public void UpdateNombaAuditSystem(NombaOnlineAuditSystemSettings nombaAuditSystemSettings)
    {
      IConfigServer server = ConfigServerFactory.GetInstance();

      var settingsUpdater = new AuditSystemCommonSettingsUpdater(server, ExchangeOnlineAuditedSystemGuid, this.auditedContainerGuid);
      settingsUpdater.UpdateAuditSystemCommonSettings(nombaAuditSystemSettings);

      var nombaSettingsNode = EllavanAuditorNodesProvider.GetAuditedSystemNode(server, this.auditedContainerGuid, ExchangeOnlineAuditedSystemGuid)
        .CheckChildByName(NombaOnlineConfigServerNames.NombaNodeName);

      if (nombaSettingsNode == null)
      {
        nombaAuditSystemSettings.Enabled = false;
        return;
      }

      bool isNombaEnabled = nombaSettingsNode.GetAttributeBool(NombaOnlineConfigServerNames.NombaEnable, false);
      // Stays enabled only if it already was and the node's attribute is true; a missing attribute
      // counts as false.
      nombaAuditSystemSettings.Enabled &= isNombaEnabled;
      // Defaults to 400 when the attribute is absent.
      nombaAuditSystemSettings.MaxCollectEvents = nombaSettingsNode.GetAttributeInt32(NombaOnlineConfigServerNames.MaxCollectEvents, 400);
      nombaAuditSystemSettings.ExtendedLogging = nombaSettingsNode.GetAttributeBool(NombaOnlineConfigServerNames.ExtendedLogging, false);

      var ownerNotificationnodes = nombaSettingsNode.CheckChildByName(NombaOnlineConfigServerNames.MailboxOwnersNotificationNodeName);
      if (ownerNotificationnodes == null)
      {
        return;
      }

      nombaAuditSystemSettings.NotificateMailboxOwners = ownerNotificationnodes.GetAttributeBool(NombaOnlineConfigServerNames.MailboxOwnersNotificationEnabled, false);
      nombaAuditSystemSettings.NotifyOnlySelectedMailboxOwners = ownerNotificationnodes.GetAttributeBool(NombaOnlineConfigServerNames.NotifyOnlySelectedMailboxOwners, false);

      var selectedSettings = ownerNotificationnodes.CheckChildByName(NombaOnlineConfigServerNames.NombaNotificationSelectedMailboxOwners);
      if (selectedSettings == null)
      {
        return;
      }

      // The list is replaced only when the selected-owners node exists, with one converted entry
      // per child in the dictionary's value order.
      nombaAuditSystemSettings.NotificationSelectedMailboxOwners.Clear();

      IEnumerable<MailAddressInfo> toPopulate = from owner in selectedSettings.GetChildrenDict().Values select ContainerConfigurationLoader.ConvertTo(owner);
      nombaAuditSystemSettings.NotificationSelectedMailboxOwners.AddRange(toPopulate);
    }
  }
}
