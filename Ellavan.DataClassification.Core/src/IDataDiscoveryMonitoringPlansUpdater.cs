/*
 * Internal contract to insert monitoring plans, delete, and read plans back as a sequence.
 */
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    internal interface IDataDiscoveryMonitoringPlansUpdater
    {
        void Insert(IEnumerable<MonitoringPlan> monitoringPlans);

        void Delete();

        IEnumerable<MonitoringPlan> Read();
    }
}
