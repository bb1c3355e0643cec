/*
 * Pairs a database name with its SQL Server name.
 */
namespace Ellavan.DataClassification
{
    public class MonitoringPlanDatabase
    {
        public string Database { get; set; }

        public string SqlServer { get; set; }
    }
}
