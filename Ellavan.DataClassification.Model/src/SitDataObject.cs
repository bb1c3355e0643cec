/*
 * A folder or file data object with its path, parent id, and the monitoring plan and item names
 * attached to it.
 */
namespace Ellavan.DataClassification
{
    public class SitDataObject
    {
        public long Index { get; set; }

        public int ObjectId { get; set; }

        public int ParentId { get; set; }

        public string ObjectPath { get; set; }

        public DataObjectType Type { get; set; }

        public string MonitoringPlanName { get; set; }

        public string ItemName { get; set; }
    }
}
