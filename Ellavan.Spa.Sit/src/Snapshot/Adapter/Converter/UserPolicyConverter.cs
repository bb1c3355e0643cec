/*
 * Converts a user policy and its zone into a PrincipalPolicy row. The row gets a freshly generated
 * id, and the policy's user name is resolved to a principal id through a map supplied by the
 * caller.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using System.Collections.Generic;

    using Common.Converter;
    using Common.IdGenerator;
    using Entity;
    using Snapshot.Entity.Common;

    using Throw = Ellavan.Common.Sit.Throw;

    internal class UserPolicyConverter : IConverter<UserPolicyWithZone, PrincipalPolicy>
    {
        private readonly int _dailyVersionId;
        private readonly IIdGenerator _generator;
        private readonly IDictionary<string, int> _principalUserNamePrincipalIdMap;

        public UserPolicyConverter(int dailyVersionId, IIdGenerator generator, IDictionary<string, int> principalUserNamePrincipalIdMap)
        {
            _dailyVersionId = dailyVersionId;
            _generator = Throw.IfNullElseReturn(generator, nameof(generator));
            _principalUserNamePrincipalIdMap = Throw.IfNullElseReturn(principalUserNamePrincipalIdMap, nameof(principalUserNamePrincipalIdMap));
        }

        public PrincipalPolicy Convert(UserPolicyWithZone source)
        {
            var userId = _generator.GenerateId();
            // The lookup matches the user name under the dictionary's own comparer. A name missing
            // from the map throws KeyNotFoundException before any row is built, although the id
            // above has already been drawn.
            var principalId = _principalUserNamePrincipalIdMap[source.Policy.UserName];
            return new PrincipalPolicy(userId, principalId, _dailyVersionId, source.Policy.IsSystemUser, EnumConverter.Convert(source.Zone), source.Policy.DisplayName);
        }
    }
}
