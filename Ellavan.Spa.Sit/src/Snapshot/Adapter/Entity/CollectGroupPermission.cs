/*
 * Immutable record of a permission level granted to a principal on one site content object,
 * holding the same three values as CollectPrincipalPermission.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Entity
{
    using SharePoint.Audit.Services.Interfaces.StateInTime.Objects;

    internal class CollectGroupPermission
    {
        public CollectGroupPermission(int levelId, int principalId, SiteContentObject instance)
        {
            LevelId = levelId;
            PrincipalId = principalId;
            Instance = instance;
        }

        public int LevelId { get; }

        public int PrincipalId { get; }

        public SiteContentObject Instance { get; }
    }
}
