/*
 * Pairs a scope's settings with the snapshot file string read from its archive; an upload sends
 * one such entry per snapshot.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.Common.SitLib.Management.Database
{
    public class SnapshotInfo
    {
        private readonly ScopeCommonSettings scopeSettings;
        private readonly string snapshot;

        public SnapshotInfo(ScopeCommonSettings settings, string path)
        {
            this.scopeSettings = settings;
            this.snapshot = path;
        }

        public ScopeCommonSettings ScopeSettings => scopeSettings;

        public string Snapshot => snapshot;
    }
}
