/*
 * Immutable holder for one principal's allowed and denied permission masks, set once in the
 * constructor and exposed through read-only properties.
 */
using Ellavan.Spa.Sit.Snapshot.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Processor
{
    internal class PoliciesEffectivePermissions
    {
        private readonly int _principalId;
        /// <summary>
        /// Kept apart from the allow mask; nothing here combines the two.
        /// </summary>
        private readonly Permission _allowMask;
        private readonly Permission _denyMask;

        public PoliciesEffectivePermissions(int principalId, Permission allowMask, Permission denyMask)
        {
            _principalId = principalId;
            _allowMask = allowMask;
            _denyMask = denyMask;
        }

        public int PrincipalId => _principalId;

        public Permission AllowMask => _allowMask;

        public Permission DenyMask => _denyMask;
    }
}
