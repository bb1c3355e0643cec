/*
 * Compares two snapshots of per-principal access entries and produces change records. ConvertTo
 * runs three passes in a fixed order (added, then removed, then modified) and joins their output
 * into one list. The first two passes are set differences and the third walks the intersection,
 * with entries matched through securityIdentifierEqualityComparer. In the third pass each matched
 * pair is then compared in full with aceAccessEqualityComparer, and only unequal pairs are
 * reported. Example: previous {A, B} and current {B, C} gives A as Added, C as Removed, and B as
 * Modified only if its two versions differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.GroupPolicy
{
    /// <summary>
    /// Converts <see cref="GpAceAccess"/> instance to <see cref="GpAceAccessDetail"/>
    /// </summary>
    internal class GpAceAccessDetailReader 
    {
        /// <summary>
        /// Static comparers shared by every instance: the first pairs entries for the set
        /// operations, and the second decides whether a matched pair differs.
        /// </summary>
        private static readonly IEqualityComparer<GpAceAccess> securityIdentifierEqualityComparer = new GpSecurityIdentifierEqualityComparer();
        private static readonly IEqualityComparer<GpAceAccess> aceAccessEqualityComparer = new GpAceAccessEqualityComparer();

        /// <summary>
        /// Converts collection of <see cref="GpAceAccess"/> to collection of <see cref="GpAceAccessDetail"/>
        /// </summary>
        /// <param name="currentValue">Current value</param>
        /// <param name="previousValue">Previous value</param>
        /// <returns>New collection of converted object</returns>
        public IEnumerable<GpAceAccessDetail> ConvertTo(IEnumerable<GpAceAccess> currentValue,
            IEnumerable<GpAceAccess> previousValue)
        {
            List<GpAceAccessDetail> accessDetails = new List<GpAceAccessDetail>();
            // AddRange enumerates the lazy Except queries here, so they read the input sequences
            // at this moment rather than later.
            accessDetails.AddRange(GetAddedAcies(currentValue, previousValue));
            accessDetails.AddRange(GetRemovedAcies(currentValue, previousValue));
            accessDetails.AddRange(GetModifiedAcies(currentValue, previousValue));

            return accessDetails;
        }

        private IEnumerable<GpAceAccessDetail> GetAddedAcies(IEnumerable<GpAceAccess> currentValue,
            IEnumerable<GpAceAccess> previousValue)
        {
            // Except returns the distinct entries of previousValue that have no match in
            // currentValue, so duplicates within previousValue collapse to one.
            IEnumerable<GpAceAccess> addedAces = previousValue.Except(currentValue, securityIdentifierEqualityComparer);
            return addedAces.Select(aceWithAddType =>
                new GpAceAccessDetail {NewAce = aceWithAddType, Type = ChangeType.Added});
        }

        private IEnumerable<GpAceAccessDetail> GetRemovedAcies(IEnumerable<GpAceAccess> currentValue,
            IEnumerable<GpAceAccess> previousValue)
        {
            IEnumerable<GpAceAccess> removedAces = currentValue.Except(previousValue, securityIdentifierEqualityComparer);
            return removedAces.Select(aceWithRemovedType =>
                new GpAceAccessDetail {NewAce = aceWithRemovedType, Type = ChangeType.Removed});
        }

        private IEnumerable<GpAceAccessDetail> GetModifiedAcies(IEnumerable<GpAceAccess> currentValue,
            IEnumerable<GpAceAccess> previousValue)
        {
            List<GpAceAccessDetail> modifiedAcies = new List<GpAceAccessDetail>();
            // Intersect yields the matching entries taken from previousValue, so sidEqualsResult
            // is the entry from previousValue.
            IEnumerable<GpAceAccess> equalsAcies = previousValue.Intersect(currentValue, securityIdentifierEqualityComparer);
            foreach (GpAceAccess sidEqualsResult in equalsAcies)
            {
                // Intersect has already shown that a match exists in currentValue, so First finds
                // one; if several match, the earliest is used.
                GpAceAccess second = currentValue.First(ace => securityIdentifierEqualityComparer.Equals(sidEqualsResult, ace));
                if (aceAccessEqualityComparer.Equals(sidEqualsResult, second))
                    continue;

                GpAceAccessDetail gpAceAccessDetail = new GpAceAccessDetail()
                {
                    NewAce = sidEqualsResult,
                    OldAce = second,
                    Type = ChangeType.Modified
                };
                modifiedAcies.Add(gpAceAccessDetail);
            }
            return modifiedAcies;
        }
    }
}
