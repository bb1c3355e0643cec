/*
 * Presents a licensed-unit collection as a collection of service plans, in the same way as the
 * license collection. Storage, duplicate handling and lookups all happen in the inner collection's
 * two dictionaries. Reads cast each unit back to a service plan with "as". Only Add puts units in,
 * and it accepts service plans only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.AzureAd.Licensing
{
    internal class AzureServicePlanCollection : ICollection<AzureServicePlan>
    {
        private readonly AzureLicensedUnitCollection units = new AzureLicensedUnitCollection();

        public AzureServicePlanCollection()
        {
        }

        public int Count => units.Count;

        public bool IsReadOnly => units.IsReadOnly;

        public void Add(AzureServicePlan servicePlan)
        {
            units.Add(servicePlan);
        }

        public void Clear()
        {
            units.Clear();
        }

        public bool Contains(AzureServicePlan servicePlan)
        {
            return units.Contains(servicePlan);
        }

        public void CopyTo(AzureServicePlan[] array, int arrayIndex)
        {
            int index = 0;
            // Copy order follows the inner string-id map. The target array must have Count free
            // slots starting at arrayIndex, since no bounds check is made here.
            foreach (AzureLicensedUnit unit in units)
            {
                array[arrayIndex + index++] = unit as AzureServicePlan;
            }
        }

        public IEnumerator<AzureServicePlan> GetEnumerator()
        {
            return units.Select((AzureLicensedUnit unit) => unit as AzureServicePlan).GetEnumerator();
        }

        public bool Remove(AzureServicePlan servicePlan)
        {
            return units.Remove(servicePlan);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Hands back the inner enumerator as it is, yielding the units without the cast that
            // the generic enumerator applies.
            return units.GetEnumerator();
        }

        /// <summary>
        /// Unknown ids give null. String ids are matched ignoring case.
        /// </summary>
        public AzureServicePlan this[string stringId] => units[stringId] as AzureServicePlan;

        public AzureServicePlan this[Guid id] => units[id] as AzureServicePlan;
    }
}
