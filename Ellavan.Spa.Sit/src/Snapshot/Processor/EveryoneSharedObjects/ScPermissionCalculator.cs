/*
 * Decides, per principal or per sharing object, whether policy masks leave some of the operation
 * permission standing, and hands the final verdict to the supplied predicate. The masks come from
 * a precomputed map keyed by principal id. A principal without an entry is treated as having empty
 * allow and deny masks. Every check reduces to one Permission value that is passed to
 * _deniedSomebodyFunction.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Processor.EveryoneSharedObjects
{
    internal class ScPermissionCalculator
    {
        private readonly int _webAppId;
        private readonly IDictionary<int, PoliciesEffectivePermissions> _principalIdVsEffectivePolicyPermissions;
        private readonly IDictionary<int, Level> _objectIdVsLevel;
        private readonly Permission _operationPermission;
        private readonly Func<Permission, bool> _deniedSomebodyFunction;

        public ScPermissionCalculator(int webAppId, IDictionary<int, PoliciesEffectivePermissions> principalIdVsEffectivePolicyPermissions, IDictionary<int, Level> sharingObjectIdVsLevel, Permission operationPermission, Func<Permission, bool> deniedSomebodyFunction)
        {
            _webAppId = webAppId;
            _principalIdVsEffectivePolicyPermissions = principalIdVsEffectivePolicyPermissions;
            _objectIdVsLevel = sharingObjectIdVsLevel;
            _operationPermission = operationPermission;
            _deniedSomebodyFunction = deniedSomebodyFunction;
        }

        /// <summary>
        /// Only the deny mask counts here: the predicate receives the operation permission minus
        /// the denied bits, and any allow mask is ignored.
        /// </summary>
        public bool IsAdminAccessAllowedByPolicies(int principalId)
        {
            Permission denyMask;
            PoliciesEffectivePermissions principalEffectivePermissions;
            if (_principalIdVsEffectivePolicyPermissions.TryGetValue(principalId, out principalEffectivePermissions))
            {
                denyMask = principalEffectivePermissions.DenyMask;
            }
            else
            {
                denyMask = Permission.EmptyMask;
            }
            return IsDeniedFor(denyMask);
        }

        /// <summary>
        /// Passing an empty grant mask makes the result depend only on the principal's own policy
        /// masks.
        /// </summary>
        public bool IsAccessAllowedByPolicies(int principalId)
        {
            return IsAccessAllowedByPolicies(principalId, Permission.EmptyMask);
        }

        public bool IsAccessAllowedToObject(int principalId, int sharingObjectId)
        {
            // The object's level grant is combined with the principal's policy allow mask. The
            // indexer throws KeyNotFoundException for an object id missing from the map.
            Permission grantMask = _objectIdVsLevel[sharingObjectId].GrantMask;
            return IsAccessAllowedByPolicies(principalId, grantMask);
        }

        private bool IsAccessAllowedByPolicies(int principalId, Permission grantMask)
        {
            Permission allowMask;
            Permission denyMask;
            PoliciesEffectivePermissions principalEffectivePermissions;
            if (_principalIdVsEffectivePolicyPermissions.TryGetValue(principalId, out principalEffectivePermissions))
            {
                allowMask = principalEffectivePermissions.AllowMask;
                denyMask = principalEffectivePermissions.DenyMask;
            }
            else
            {
                allowMask = Permission.EmptyMask;
                denyMask = Permission.EmptyMask;
            }
            return IsAccessAllowedByPolicies(allowMask, denyMask, grantMask);
        }

        private bool IsAccessAllowedByPolicies(Permission allowMask, Permission denyMask, Permission grantMask)
        {           
            // Allowed bits are those granted by policy or level, limited to the operation and
            // minus denials. For example, allow 0010, grant 0100, operation 0111 and deny 0100
            // give (0110 & 0111) & 1011 = 0010.
            Permission rest = (allowMask | grantMask) & _operationPermission & ~denyMask ;
            return _deniedSomebodyFunction(rest);
        }

        private bool IsDeniedFor(Permission denyMask)
        {
            Permission rest = _operationPermission & ~denyMask;
            return _deniedSomebodyFunction(rest);
        }
    }
}
