/*
 * Tri-state anonymous access setting that keeps NotSupported apart from Disabled.
 */
namespace Ellavan.Spa.Sit.Snapshot.Entity.Enums
{
    enum AnonymousAllowedState
    {
        Disabled = 0,
        Enabled = 1,
        NotSupported = 2
    }
}
