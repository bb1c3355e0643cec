/*
 * A permission level, made of its id, its name, and its rights held as a RolePermissions mask.
 */
namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    public class Level
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public RolePermissions Mask { get; set; }
    }
}
