/*
 * Settings manager for GpRealTimeCollectionSettings; it passes the custom settings group
 * "GroupPolicyRealtime" to its base.
 */
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    public class GpRealTimeCollectionSettingsManager : DataCollectionSettingsManager<GpRealTimeCollectionSettings>
    {
        public GpRealTimeCollectionSettingsManager() : base(GpRealTimeCollectorCustomSettingsGroup) { }

        /// <summary>
        /// Static initialisers run before any instance constructor, so this value is already set
        /// when the base call reads it.
        /// </summary>
        private static readonly string GpRealTimeCollectorCustomSettingsGroup = "GroupPolicyRealtime";
    }
}
