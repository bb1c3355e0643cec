/*
 * One monitoring plan item, tied to its plan through MonitoringPlanId.
 */
namespace Ellavan.DataClassification
{
    public class MonitoringPlanItem
    {
        public int Id { get; set; }

        public int MonitoringPlanId { get; set; }

        public string Type { get; set; }

        public string Value { get; set; }
    }
}
