/*
 * Drops Azure AD changes whose initiator is missing or listed as incorrect, and lazily yields the
 * rest in their original order.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public class AzureAdChangeWhoFilter : IFilter<AzureAdChange>, IDisposable
    {
        /// <summary>
        /// Case-insensitive, so listed initiators match regardless of casing, and duplicates from
        /// the constructor collapse.
        /// </summary>
        private readonly ICollection<string> incorrectWhos = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public AzureAdChangeWhoFilter(ICollection<string> incorrectWhoCollection)
        {
            incorrectWhos.AddRange(incorrectWhoCollection);
        }

        public void Dispose()
        {
        }

        public IEnumerable<AzureAdChange> Filter(IEnumerable<AzureAdChange> items)
        {
            foreach (AzureAdChange item in items)
            {
                if (!Filter(item))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Returns true for items to discard: a null Subject, a null or empty initiator, or an
        /// initiator in the set. The sequence overload keeps only items for which this returns
        /// false.
        /// </summary>
        public bool Filter(AzureAdChange item)
        {
            if (item.Subject == null)
                return true;

            var whoId = item.Subject.Initiator;
            return string.IsNullOrEmpty(whoId) || incorrectWhos.Contains(whoId);
        }
    }
}
