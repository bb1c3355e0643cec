/*
 * Treats two monitoring plans as equal when their Guids match and their Database.Database names
 * match ignoring case; Name and SqlServer are ignored.
 */
using System;
using System.Collections.Generic;

using Ellavan.DataClassification.Configuration;

namespace Ellavan.DataClassification.Core
{
    internal class MonitoringPlanEqualityComparer : IEqualityComparer<MonitoringPlan>
    {
        #region IEqualityComparer Implementation
        public bool Equals(MonitoringPlan x, MonitoringPlan y)
        {
            return
                x.Guid.Equals(y.Guid) &&
                x.Database.Database.Equals(y.Database.Database, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(MonitoringPlan x)
        {
            // The hash XORs the Guid hash with a case-insensitive hash of the database name, so
            // plans that are equal under Equals always hash alike.
            return x.Guid.GetHashCode() ^ StringComparer.OrdinalIgnoreCase.GetHashCode(x.Database.Database);
        }
        #endregion
    }
}
