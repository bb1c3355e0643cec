/*
 * Resolves a display name from a path and a policy GUID, and ResetCache drops whatever is cached
 * for one policy.
 */
using Ellavan.ADA.AuditTypes;
using Ellavan.ADA.GroupPolicy.ChangeProviderEngine;
using Ellavan.Common.Verification;
using System;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    interface IGroupPolicyDisplayNameResolver
    {
        string DisplayName(string path, Guid policyId);
        void ResetCache(Guid policyId);
    }
}
