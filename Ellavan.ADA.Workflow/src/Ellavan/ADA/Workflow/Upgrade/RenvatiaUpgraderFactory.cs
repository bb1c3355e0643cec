/*
 * Builds the upgrader for one scope by layering wrappers around a RenvatiaUpgrader. The inner
 * upgrader goes into an ImpersonatedUpgrader with the scope's account info, and that goes into a
 * SynchronizedUpgrader with a name derived from the scope name and a fixed timeout.
 */
using System;

using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Workflow.Upgrade
{
    public class RenvatiaUpgraderFactory
    {
        readonly ScopeCommonSettings itemSettings;
        readonly CommonSettings commonSettings;
        readonly AuditSystemCommonSettings auditSystemSettings;

        public RenvatiaUpgraderFactory(ScopeCommonSettings itemSettings, CommonSettings commonSettings, AuditSystemCommonSettings auditSystemSettings)
        {
            this.itemSettings = itemSettings;
            this.commonSettings = commonSettings;
            this.auditSystemSettings = auditSystemSettings;
        }

        /// <summary>
        /// The timeout is three days (days, hours, minutes, seconds).
        /// </summary>
        private static readonly TimeSpan upgradeTimeout = new TimeSpan(3, 0, 0, 0);
            
        public IUpgrader CreateUpgrader()
        {
            // Each call builds a new upgrader chain from the same stored settings.
            return new SynchronizedUpgrader(new ImpersonatedUpgrader(new RenvatiaUpgrader(itemSettings, commonSettings, auditSystemSettings), itemSettings.AccountInfo),
                CreateMutexName(),
                upgradeTimeout);
        }

        string CreateMutexName()
        {
            // The name depends only on the scope name, so scopes with the same name share it and
            // scopes with different names do not.
            return "RenvatiaUpgrader_" + itemSettings.Name;
        }
    }
}
