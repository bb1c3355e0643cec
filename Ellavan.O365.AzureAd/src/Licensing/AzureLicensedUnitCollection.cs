/*
 * Stores licensed units in two dictionaries at once, one keyed by string id ignoring case and one
 * keyed by Guid, so either id finds the same object. Add, Clear and Remove update both maps.
 * Count, CopyTo and enumeration read only the string-id map. The indexers return null for an
 * absent key instead of throwing.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Licensing
{
    internal class AzureLicensedUnitCollection : ICollection<AzureLicensedUnit>
    {
        /// <summary>
        /// With ordinal ignore-case comparison, "ABC" and "abc" are the same key. A null StringId
        /// throws ArgumentNullException from the key lookup in Contains, before anything is stored.
        /// </summary>
        private Dictionary<string, AzureLicensedUnit> unitsByStringId = new Dictionary<string, AzureLicensedUnit>(StringComparer.OrdinalIgnoreCase);

        private Dictionary<Guid, AzureLicensedUnit> unitsById = new Dictionary<Guid, AzureLicensedUnit>();

        public AzureLicensedUnitCollection()
        {
        }

        public int Count => unitsByStringId.Count;

        public bool IsReadOnly => false;

        public void Add(AzureLicensedUnit unit)
        {
            // A unit is skipped silently if either its string id or its Guid is already present,
            // so both maps gain entries together. For example, adding a unit with a new string id
            // but an existing Guid leaves Count unchanged.
            if (!Contains(unit))
            {
                unitsByStringId.Add(unit.StringId, unit);
                unitsById.Add(unit.Id, unit);
            }
        }

        public void Clear()
        {
            unitsById.Clear();
            unitsByStringId.Clear();
        }

        /// <summary>
        /// Checks the string id first and the Guid only on a miss. A match on either key counts as
        /// contained, even when the stored unit is a different object.
        /// </summary>
        public bool Contains(AzureLicensedUnit unit)
        {
            if (Contains(unit.StringId))
            {
                return true;
            }
            bool containsId = Contains(unit.Id);
            return containsId;
        }

        public bool Contains(string stringId)
        {
            bool contains = unitsByStringId.ContainsKey(stringId);
            return contains;
        }

        public bool Contains(Guid id)
        {
            bool contains = unitsById.ContainsKey(id);
            return contains;
        }

        public AzureLicensedUnit this[string stringId]
        {
            get
            {
                // On a miss, TryGetValue sets unit to null, so an unknown id yields null.
                unitsByStringId.TryGetValue(stringId, out AzureLicensedUnit unit);
                AzureLicensedUnit result = unit;
                return result;
            }
        }

        public AzureLicensedUnit this[Guid id]
        {
            get
            {
                unitsById.TryGetValue(id, out AzureLicensedUnit unit);
                AzureLicensedUnit result = unit;
                return result;
            }
        }

        public void CopyTo(AzureLicensedUnit[] array, int arrayIndex)
        {
            int index = 0;
            // Copies in string-map order without a bounds check. The array needs Count slots
            // starting at arrayIndex.
            foreach (KeyValuePair<string, AzureLicensedUnit> pair in unitsByStringId)
            {
                array[arrayIndex + index++] = pair.Value;
            }
        }

        public IEnumerator<AzureLicensedUnit> GetEnumerator()
        {
            // The boxed value enumerator of the dictionary implements IEnumerator of the unit
            // type, so this cast succeeds.
            IEnumerator<AzureLicensedUnit> enumerator = (IEnumerator<AzureLicensedUnit>)unitsByStringId.Values.GetEnumerator();
            return enumerator;
        }

        public bool Remove(AzureLicensedUnit unit)
        {
            // Both keys are taken from the given unit. The return value reflects only the
            // string-id map.
            bool removed = unitsByStringId.Remove(unit.StringId);
            unitsById.Remove(unit.Id);
            return removed;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            IEnumerator<AzureLicensedUnit> enumerator = GetEnumerator();
            return enumerator;
        }
    }
}
