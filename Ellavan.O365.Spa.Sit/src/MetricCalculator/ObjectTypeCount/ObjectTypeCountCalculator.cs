/*
 * Counts how many objects passed to Put have the SpoObject type chosen at construction. Calculate
 * returns the running total at any time and does not reset it.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.MetricCalculator.ObjectTypeCount
{
    internal class ObjectTypeCountCalculator : IObjectTypeCountCalculator
    {
        private readonly SpoObjectType objectType;
        private int result;

        public ObjectTypeCountCalculator(SpoObjectType objectType)
        {
            this.objectType = objectType;
            this.result = 0;
        }

        public void Put(SpoObject item)
        {
            // Feeding the same object twice counts it twice, because nothing tracks identity.
            if (item.Type == this.objectType)
            {
                this.result++;
            }
        }

        public void Put(IEnumerable<SpoObject> items)
        {
            foreach (var obj in items)
            {
                this.Put(obj);
            }
        }

        public int Calculate()
        {
            return this.result;
        }
    }
}
