/*
 * Maps monitoring plan item type names to integer codes, in both directions, through a dictionary
 * supplied by the subclass.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.DataClassification
{
    public abstract class DdcSupportedMonitoringPlanItemTypes : IDdcSupportedMonitoringPlanItemTypes
    {
        private readonly Dictionary<string, int> _dictItemTypes;

        protected DdcSupportedMonitoringPlanItemTypes(Dictionary<string, int> dictItemTypes)
        {
            _dictItemTypes = dictItemTypes;
        }

        public bool HasSupportedItemType(string itemType)
        {
            return _dictItemTypes.ContainsKey(itemType);
        }

        public int ConvertTo(MonitoringPlanItem mpItem)
        {
            // An item type not in the dictionary makes the indexer throw KeyNotFoundException;
            // HasSupportedItemType is the check for that.
            return _dictItemTypes[mpItem.Type];
        }

        public string ConvertTo(int itemType)
        {
            // An unknown code makes First throw InvalidOperationException; when several names
            // share a code, the first one enumerated wins.
            return _dictItemTypes.First(x => x.Value.Equals(itemType)).Key;
        }
    }
}
