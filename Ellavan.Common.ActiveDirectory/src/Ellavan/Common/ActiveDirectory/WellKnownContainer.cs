/*
 * Names well-known directory containers, such as Users, Computers and Deleted Objects.
 */
namespace Ellavan.Common.ActiveDirectory
{
    public enum WellKnownContainer
    {
        Users,
        Computers,
        System,
        DomainControllers,
        Infrastructure,
        DeletedObjects,
        LostandFound
    }
}
