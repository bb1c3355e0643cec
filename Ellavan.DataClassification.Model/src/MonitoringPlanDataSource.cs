/*
 * One data source of a monitoring plan, with its type GUID, an enabled flag and its items.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.DataClassification
{
    public class MonitoringPlanDataSource
    {
        public MonitoringPlanDataSource()
        {
            // Sources start enabled; Items stays null until assigned.
            Enabled = true;
        }

        public Guid Type { get; set; }

        public bool Enabled { get; set; }

        public IEnumerable<MonitoringPlanItem> Items { get; set; }
    }
}
