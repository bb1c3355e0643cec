/*
 * Stores SIDs in two places. Account SIDs that are not themselves a domain SID are split into
 * their account domain SID, used as a shared dictionary key, and a numeric relative identifier
 * taken from the last dash-separated part; all other SIDs are kept whole in a hash set. Add,
 * Contains and Remove route each SID with the same test, so that test must stay identical in all
 * three. Enumeration yields the whole SIDs first and then rebuilds each split SID from its key and
 * number as a new SecurityIdentifier object.
 */
using System.Security.Principal;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Ellavan.Common.Services.Security
{
    /// <summary>
    /// Implements a collection of security IDs (SecurityIdentifier objects). SID account domain parts are shared
    /// between collection's items (stored in dictionary keys). This behavior reduces memory consumption when
    /// collection is large.
    /// </summary>
    public class SecurityIdentifierCollection : ICollection<SecurityIdentifier>
    {
        /// <summary>
        /// A domain key remains after its last relative identifier is removed, and its empty set
        /// adds nothing to Count or enumeration.
        /// </summary>
        private Dictionary<SecurityIdentifier, HashSet<long>> idCollection = new Dictionary<SecurityIdentifier, HashSet<long>>();
        private HashSet<SecurityIdentifier> nonAccountsIds = new HashSet<SecurityIdentifier>();

        /// <summary>
        /// Provides enumerator for underlying dictionary.
        /// </summary>
        public IEnumerator<SecurityIdentifier> GetEnumerator()
        {
            foreach (var sid in nonAccountsIds)
                yield return sid;

            foreach (var item in idCollection)
                foreach (var rid in item.Value)
                    yield return MakeSID(item.Key, rid);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Adds item to collection.
        /// </summary>
        public void Add(SecurityIdentifier item)
        {
            // IsAccountSid is checked first, so IsAccountDomainSid only runs for account SIDs; a
            // domain SID equals its own AccountDomainSid and is stored whole.
            if (!item.IsAccountSid() || IsAccountDomainSid(item))
            {
                nonAccountsIds.Add(item);
                return;
            }
            if (!idCollection.ContainsKey(item.AccountDomainSid))
                idCollection.Add(item.AccountDomainSid, new HashSet<long>());
            // For S-1-5-21-10-20-30-1001 the key is S-1-5-21-10-20-30 and 1001 is stored, and
            // adding the same SID again leaves the set unchanged.
            idCollection[item.AccountDomainSid].Add(GetRid(item));
        }

        public void Clear()
        {
            idCollection.Clear();
            nonAccountsIds.Clear();
        }

        public bool Contains(SecurityIdentifier item)
        {
            bool result = false;
            if (!item.IsAccountSid() || IsAccountDomainSid(item))
            {
                result = nonAccountsIds.Contains(item);
            }
            else
            {
                HashSet<long> subDictionary;
                if (idCollection.TryGetValue(item.AccountDomainSid, out subDictionary))
                {
                    result = subDictionary.Contains(GetRid(item));
                }
            }
            return result;
        }

        public void CopyTo(SecurityIdentifier[] array, int arrayIndex)
        {
            // Items are written in enumeration order, with no bounds check beyond the array's own.
            foreach (var item in this)
                array[arrayIndex++] = item;
        }

        public bool Remove(SecurityIdentifier item)
        {
            bool result = false;
            if (!item.IsAccountSid() || IsAccountDomainSid(item))
            {
                result = nonAccountsIds.Remove(item);
            }
            else
            {
                HashSet<long> subDictionary;
                if (idCollection.TryGetValue(item.AccountDomainSid, out subDictionary))
                {
                    result = subDictionary.Remove(GetRid(item));
                }
            }
            return result;
        }

        /// <summary>
        /// Total number of SecurityIdentifier objects in collection.
        /// </summary>
        public int Count
        {
            get { return nonAccountsIds.Count + idCollection.Values.Sum(rids => rids.Count); }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        private static long GetRid(IdentityReference value)
        {
            // Parses the text after the last dash as a 64-bit number, so S-1-5-21-10-20-30-1001
            // gives 1001.
            return Convert.ToInt64(value.Value.Split('-').Last());
        }

        private static SecurityIdentifier MakeSID(IdentityReference prefix, long suffix)
        {
            // Joins the key and number with a dash, which reverses the split made by Add.
            return new SecurityIdentifier(string.Format("{0}-{1}", prefix.Value, suffix));
        }

        private static bool IsAccountDomainSid(SecurityIdentifier item)
        {
            return item.AccountDomainSid == item;
        }
    }
}
