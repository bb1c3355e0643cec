// Written from its callers (ConfigurationService.SetConfiguration / GetRemovedConfiguration, ConfigurationSynchronizer.MergeAuditItemsCurrentProperties).
using System;
using Ellavan.Spa.Services.Interfaces;
using SharePointAuditConfiguration = Ellavan.SharePoint.Audit.Services.Interfaces.AuditConfiguration;

namespace Ellavan.Spa.Services.SpaService
{
    internal static class AuditConfigurationHelper
    {
        /// <summary>
        /// The settings SharePoint is to take off: the site collections and webs of the farm whose
        /// audit is being turned off (Disabling, RemoteDisabling), with the settings they still hold.
        /// A null farm gives an empty configuration. The farm itself is left alone.
        /// </summary>
        public static SharePointAuditConfiguration GetRemovedConfiguration(FarmAuditItem farm)
        {
            if (farm == null)
                return new SharePointAuditConfiguration();
            return new AuditConfigurationConverter(farm, IsRemoved).Convert();
        }

        /// <summary>Calls the action on every web application, site collection and web of the tree.</summary>
        public static void UpdateAuditItems(FarmAuditItem farm, Action<SharePointAuditItem> action)
        {
            farm?.Traverse(action);
        }

        /// <summary>Web applications always take part (they carry no settings of their own).</summary>
        private static bool IsRemoved(SharePointAuditItem item)
        {
            return item is WebAppAuditItem
                || item.Status.State == AuditItemState.Disabling
                || item.Status.State == AuditItemState.RemoteDisabling;
        }
    }
}
