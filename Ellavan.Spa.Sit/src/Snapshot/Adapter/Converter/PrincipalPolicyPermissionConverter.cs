/*
 * Links a policy Guid to its integer id from the supplied map and stamps the result with the daily
 * version id.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using System;
    using System.Collections.Generic;

    using Common.Converter;
    using Snapshot.Entity.Common;

    using Throw = Ellavan.Common.Sit.Throw;

    internal class PrincipalPolicyPermissionConverter : IConverter<Guid, PrincipalPolicyPermission>
    {
        private readonly int _dailyVersionId;
        private readonly IDictionary<Guid, int> _policyPermissionMap;

        public PrincipalPolicyPermissionConverter(int dailyVersionId, IDictionary<Guid, int> policyPermissionMap)
        {
            _dailyVersionId = dailyVersionId;
            _policyPermissionMap = Throw.IfNullElseReturn(policyPermissionMap, nameof(policyPermissionMap));
        }

        public PrincipalPolicyPermission Convert(Guid source)
        {
            // The dictionary indexer throws KeyNotFoundException when the Guid has no entry, so
            // every Guid passed in must already be in the map.
            return new PrincipalPolicyPermission(_dailyVersionId, _policyPermissionMap[source]);
        }
    }
}
