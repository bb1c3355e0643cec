/*
 * Links a principal to a permission level through two ids, LevelId and PrincipalId.
 */
namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    public class RoleAssignment
    {
        public long LevelId { get; set; }

        public long PrincipalId { get; set; }
    }
}
