/*
 * Pairs an object id with the property name/value dictionary read for it, and gives read-only
 * access to both.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    public class AzureAdQueryResult
    {
        private readonly Guid _objectId;

        private readonly IDictionary<string, string> _properties;

        public Guid ObjectId => _objectId;

        public IDictionary<string, string> Properties => _properties;

        public AzureAdQueryResult(Guid objectId, IDictionary<string, string> properties)
        {
            _properties = properties;
            _objectId = objectId;
        }

        /// <summary>
        /// Lookup goes straight to the stored dictionary, so key matching follows that dictionary's
        /// comparer.
        /// </summary>
        public bool TryGetValue(string propertyName, out string propertyValue)
        {
            return Properties.TryGetValue(propertyName, out propertyValue);
        }
    }
}
