/*
 * Serializable settings for Group Policy data collection that hold one snapshot settings object,
 * with a helper that ties the type to a fixed settings file name through the generic settings
 * manager.
 */
using System;
using Ellavan.ADA.Common.Settings;

namespace Ellavan.ADA.GroupPolicy
{
    [Serializable]
    public class GroupPolicyDataCollectionSettings
    {
        private readonly ActiveDirectorySnapshotSettings snapshotSettings = new ActiveDirectorySnapshotSettings();
        public ActiveDirectorySnapshotSettings SnapshotSettings => this.snapshotSettings;
    }

    public class GroupPolicyDataCollectionSettingsHelper : DataCollectionSettingsManager<GroupPolicyDataCollectionSettings>
    {
        public static readonly string GroupPolicySettingsFileName = "Ellavan.ADA.GroupPolicy.Settings";

        public GroupPolicyDataCollectionSettingsHelper() : base(GroupPolicySettingsFileName) { }
    }
}
