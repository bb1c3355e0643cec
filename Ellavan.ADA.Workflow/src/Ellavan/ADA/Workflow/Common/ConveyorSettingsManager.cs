/*
 * Assembles conveyor settings from two constructor values and the SuperSettings singleton. The
 * Exchange and group policy settings share one status path, which stays null when the path-less
 * constructor is used. Their snapshots are read from the singleton at each call, not at
 * construction.
 */
using Ellavan.ADA.Common;

namespace Ellavan.ADA.Workflow.Common
{
    public class ConveyorSettingsManager : IConveyorSettingsCreator
    {
        private string statusPath;
        private readonly bool incrementalUpdate;

        /// <summary>
        /// Chains to the other constructor for the incremental flag, then sets the status path.
        /// </summary>
        public ConveyorSettingsManager(string statusPath, bool incrementalUpdate = false)
            : this(incrementalUpdate)
        {
            this.statusPath = statusPath;
        }

        public ConveyorSettingsManager(bool incrementalUpdate = false)
        {
            this.incrementalUpdate = incrementalUpdate;
        }

        public ProductConveyorSettingsContainer GetProductConveyorSettings()
        {
            var commonSettings = this.GetCommonSettings();
            var exchangeSettings = GetExchangeServersSettings();

            return new ProductConveyorSettingsContainer(commonSettings, exchangeSettings, GetGroupPolicySettings());
        }

        public ExchangeServersConveyorSettings GetExchangeServersSettings()
        {
            var exchangeSettings = new ExchangeServersConveyorSettings
            {
                Snapshot = Singleton<Ellavan.ADA.Common.Settings.SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation,
                StatusFilePath = this.statusPath
            };

            return exchangeSettings;
        }

        public GroupPolicyConveyorSettings GetGroupPolicySettings()
        {
            var groupPolicySettings = new GroupPolicyConveyorSettings
            {
                Snapshot = Singleton<Ellavan.ADA.Common.Settings.SuperSettings>.Instance.SharedData.GroupPolicySnapshotInformation,
                StatusFilePath = this.statusPath
            };

            return groupPolicySettings;
        }

        public ConveyorSettings GetCommonSettings()
        {
            // Only IncrementalUpdate is set; the other ConveyorSettings members keep their
            // defaults.
            var commonSettings = new ConveyorSettings {IncrementalUpdate = this.incrementalUpdate};
            return commonSettings;
        }
    }
}
