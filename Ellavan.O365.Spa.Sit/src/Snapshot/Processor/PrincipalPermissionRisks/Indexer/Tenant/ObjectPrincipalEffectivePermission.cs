/*
 * Immutable record that pairs an object id and a principal id with the Permissions value that
 * applies to that principal on that object.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.Tenant
{
    internal class ObjectPrincipalEffectivePermission
    {
        private readonly int _objectId;
        private readonly int _principalId;
        private readonly Permissions _effectivePermissions;

        /// <summary>
        /// Values are stored as given with no checks, so zero or negative ids are accepted.
        /// </summary>
        public ObjectPrincipalEffectivePermission(int objectId, int principalId, Permissions effectivePermissions)
        {
            _objectId = objectId;
            _principalId = principalId;
            _effectivePermissions = effectivePermissions;
        }

        public int ObjectId => _objectId;
        public int PrincipalId => _principalId;
        public Permissions EffectivePermissions => _effectivePermissions;
    }
}
