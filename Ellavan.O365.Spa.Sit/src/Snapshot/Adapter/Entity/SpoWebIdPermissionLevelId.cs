/*
 * Immutable pair of a web id and a permission level id. SpoGroupPermissionConverter builds one per
 * assignment and passes it as the key to the permission level generator.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Entity
{
    public class SpoWebIdPermissionLevelId
    {
        private readonly string _webId;
        private readonly long _permissionLevelId;

        public SpoWebIdPermissionLevelId(string webId, long permissionLevelId)
        {
            _webId = webId;
            _permissionLevelId = permissionLevelId;
        }

        public string WebId => _webId;


        public long PermissionLevelId => _permissionLevelId;
    }
}
