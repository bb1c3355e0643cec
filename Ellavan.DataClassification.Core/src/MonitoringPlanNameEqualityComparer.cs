/*
 * Treats two monitoring plans as equal when their names match ignoring case, with a matching
 * case-insensitive hash; MonitoringPlanItemsEqualityComparer uses it to spot plans that differ
 * only by name.
 */
using System;
using System.Collections.Generic;

using Ellavan.DataClassification.Configuration;

namespace Ellavan.DataClassification.Core
{
    internal class MonitoringPlanNameEqualityComparer : IEqualityComparer<MonitoringPlan>
    {
        #region Implementation IEqualityComparer
        public bool Equals(MonitoringPlan x, MonitoringPlan y)
        {
            return x.Name.Equals(y.Name, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(MonitoringPlan x)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(x.Name);
        }
        #endregion
    }
}
