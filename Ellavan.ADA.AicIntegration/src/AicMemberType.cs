/*
 * Member kinds with fixed, non-contiguous numeric codes 4, 5 and 10.
 */
namespace Ellavan.ADA.AicIntegration
{
    internal enum AicMemberType
    {
        User = 4,

        Group = 5,

        Computer = 10
    }
}
