/*
 * Converts collected permission policies into PermissionPolicy rows stamped with the daily version
 * id. Each policy's Guid is recorded against its generated id in a dictionary supplied by the
 * caller, so the mapping can be read after conversion.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using System;
    using System.Collections.Generic;

    using Common;
    using Common.Converter;
    using Common.IdGenerator;
    using Snapshot.Entity.Common;
    using Snapshot.Entity.Enums;
    using SharePoint.Audit.Services.Interfaces;
    using SharePoint.Audit.Services.Interfaces.StateInTime;
    using SharePoint.Audit.Services.Interfaces.StateInTime.Common;

    using Throw = Ellavan.Common.Sit.Throw;

    internal class PolicyConverter : IConverter<PermissionPolicyData, PermissionPolicy>
    {
        private readonly int _dailyVersionId;
        private readonly IIdGenerator _generator;
        private readonly IDictionary<Guid, int> _policyIdMap;
        private readonly global::Common.Logging.ILog logger = global::Common.Logging.LogManager.GetCurrentClassLogger();

        public PolicyConverter(int dailyVersionId, IIdGenerator generator, IDictionary<Guid, int> policyIdMap)
        {
            _dailyVersionId = dailyVersionId;
            _generator = Throw.IfNullElseReturn(generator, nameof(generator));
            _policyIdMap = Throw.IfNullElseReturn(policyIdMap, nameof(policyIdMap));
        }

        public PermissionPolicy Convert(PermissionPolicyData source)
        {
            // A new id is drawn on every call, including calls for a Guid that is already in the
            // map.
            var generatedId = _generator.GenerateId();
            // Only the first policy seen with a given Guid is recorded. For example, if two
            // policies share Guid G and get ids 5 and then 6, the map keeps G to 5 and the second
            // call only logs a warning, yet it still returns a policy with id 6.
            if (!_policyIdMap.ContainsKey(source.Id))
            {
                _policyIdMap.Add(source.Id, generatedId);
            }
            else
            {
                logger.WarnFormat(@"Policy with name '{0}' has Policy.id which collides with another policy during PolicyConverter processing. Daily version id: {1}", source.Name, _dailyVersionId);
            }

            return new PermissionPolicy(generatedId, source.Name, EnumConverter.Convert(source.DenyPermissions), EnumConverter.Convert(source.GrantPermissions), _dailyVersionId, source.IsSiteAdmin, source.IsSiteAuditor);
        }
    }
}
