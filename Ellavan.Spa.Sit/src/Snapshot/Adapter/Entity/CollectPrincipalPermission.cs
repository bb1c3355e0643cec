/*
 * Immutable record of a permission level granted to a principal on one site content object, with a
 * ToString that spells out the level, the principal and the object's id, name, URL and unique role
 * assignment flag.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Entity
{
    using System.Text;

    using SharePoint.Audit.Services.Interfaces.StateInTime.Objects;

    internal class CollectPrincipalPermission
    {
        public CollectPrincipalPermission(int levelId, int principalId, SiteContentObject instance)
        {
            LevelId = levelId;
            PrincipalId = principalId;
            Instance = instance;
        }

        public int LevelId { get; }

        public int PrincipalId { get; }

        public SiteContentObject Instance { get; }

        /// <summary>
        /// Reads Instance without a null check, so a null Instance makes this throw
        /// NullReferenceException. The output looks like CollectPrincipalPermission {LevelId: 7,
        /// PrincipalId: 12, SharePoint: .TypeName{Id: guid, Name: n, Url: u, UniqueRoleAssignment:
        /// True, }}, where TypeName is the runtime type of Instance.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder("CollectPrincipalPermission {")
                .Append("LevelId: ")
                .Append(LevelId)
                .Append(", PrincipalId: ")
                .Append(PrincipalId)
                .Append(", SharePoint: ")
                .Append('.')
                .Append(Instance.GetType().Name)
                    .Append("{")
                    .Append("Id: ")
                    .Append(Instance.Id.Id)
                    .Append(", ")
                    .Append("Name: ")
                    .Append(Instance.Name)
                    .Append(", ")
                    .Append("Url: ")
                    .Append(Instance.Url)
                    .Append(", ")
                    .Append("UniqueRoleAssignment: ")
                    .Append(Instance.HasUniqueRoleAssignments)
                    .Append(", ")
                    .Append("}")
                .Append('}')
                .ToString();
        }
    }
}
