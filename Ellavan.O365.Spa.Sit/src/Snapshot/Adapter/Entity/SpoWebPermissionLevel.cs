/*
 * Immutable pairing of a collected web with a permission Level, both stored as given without
 * checks.
 */
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Entity
{
    public class SpoWebPermissionLevel
    {
        private readonly Web _web;
        private readonly Level _permissionLevel;

        public SpoWebPermissionLevel(Web web, Level permissionLevel)
        {
            _web = web;
            _permissionLevel = permissionLevel;
        }

        public Web Web => _web;

        public Level PermissionLevel => _permissionLevel;
    }
}
