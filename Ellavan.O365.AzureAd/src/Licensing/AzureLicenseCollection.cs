/*
 * Presents a shared licensed-unit collection as a collection of licenses, so that adding, removing
 * and looking up by string id or Guid all go through its two dictionaries. Reads cast each stored
 * unit back with "as". Only Add puts units in, and it accepts licenses only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.AzureAd.Licensing
{
    internal class AzureLicenseCollection : ICollection<AzureLicense>
    {
        private readonly AzureLicensedUnitCollection units = new AzureLicensedUnitCollection();

        public AzureLicenseCollection()
        {
        }

        public int Count => units.Count;

        public bool IsReadOnly => units.IsReadOnly;

        public void Add(AzureLicense license)
        {
            units.Add(license);
        }

        public void Clear()
        {
            units.Clear();
        }

        public bool Contains(AzureLicense license)
        {
            return units.Contains(license);
        }

        public void CopyTo(AzureLicense[] array, int arrayIndex)
        {
            int index = 0;
            // Copies in the order of the inner collection's string-id map, with no bounds check.
            // The array must have Count free slots starting at arrayIndex, or an index exception
            // stops the copy partway through.
            foreach (AzureLicensedUnit unit in units)
            {
                array[arrayIndex + index++] = unit as AzureLicense;
            }
        }

        public IEnumerator<AzureLicense> GetEnumerator()
        {
            return units.Select((AzureLicensedUnit unit) => unit as AzureLicense).GetEnumerator();
        }

        public bool Remove(AzureLicense license)
        {
            return units.Remove(license);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator hands back the inner units directly, without the per-item
            // cast that the generic one applies.
            return units.GetEnumerator();
        }

        /// <summary>
        /// An absent key returns null, because the inner indexer uses TryGetValue. String ids match
        /// case-insensitively.
        /// </summary>
        public AzureLicense this[string stringId] => units[stringId] as AzureLicense;

        public AzureLicense this[Guid id] => units[id] as AzureLicense;
    }
}
