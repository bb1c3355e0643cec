/*
 * Looks up which monitoring plan item a data classification object belongs to, and copies that
 * item's plan and item identifiers onto the object. Every lookup rebuilds the item list from the
 * current user configuration and groups it by item type. For each group it asks the injected
 * comparer factory for a type-specific comparer to find a match, and the first group that yields
 * an item wins. Update and ItemExists share that lookup, so both see the same match.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.DataClassification.Settings;

namespace Ellavan.DataClassification.Core
{
    public class DataClassificationMonitoringPlanDataUpdater
    {
        private DataDiscoveryConfiguration _configuration;
        private readonly IMonitoringPlanItemEqualityComparerFactory _mpItemEqualityComparerFactory;

        public DataClassificationMonitoringPlanDataUpdater(DataDiscoveryConfiguration configuration, IMonitoringPlanItemEqualityComparerFactory mpItemEqualityComparerFactory)
        {
            _configuration = configuration;
            _mpItemEqualityComparerFactory = mpItemEqualityComparerFactory;
        }

        private DataDiscoveryConfiguration Configuration => _configuration;
        private IMonitoringPlanItemEqualityComparerFactory MpItemEqualityComparerFactory => _mpItemEqualityComparerFactory;

        private IEnumerable<MonitoringPlanItem> GetDataItemsFromConfiguration()
        {
            return DataDiscoveryMonitoringPlansUpdater.ConvertTo(
                    Configuration.UserConfiguration.EllavanAuditorSettings.MonitoringPlanConfiguration.MonitoringPlans);
        }

        /// <summary>
        /// Leaves the object untouched when no item matches, so earlier plan and item ids on it
        /// survive.
        /// </summary>
        public void Update(DataClassificationObject dcObject)
        {
            var mpItem = GetMonitoringPlanItem(dcObject);
            if (mpItem == null)
                return;
            dcObject.MonitoringPlanId = mpItem.MonitoringPlanId;
            dcObject.ItemId = mpItem.Id;
        }
        public bool ItemExists(DataClassificationObject dcObject)
        {
            return GetMonitoringPlanItem(dcObject) != null;
        }
        /// <summary>
        /// Groups come out in the order each type first appears in the converted list, so when two
        /// types could match, the type seen earlier decides.
        /// </summary>
        private MonitoringPlanItem GetMonitoringPlanItem(DataClassificationObject dcObject)
        {
            var mpItems = GetDataItemsFromConfiguration();
            foreach (var mp in mpItems.GroupBy(item => item.Type))
            {
                var cachedMpItem = MpItemEqualityComparerFactory.EqualityComparer(mp.Key).MonitoringPlanItem(dcObject, mp);
                if (cachedMpItem == null)
                    continue;
                return cachedMpItem;
            }
            return null;
        }
    }
}
