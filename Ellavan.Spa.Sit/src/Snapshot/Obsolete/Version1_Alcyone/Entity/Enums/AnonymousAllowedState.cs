/*
 * Anonymous access state, implicitly numbered Disabled 0, Enabled 1, NotSupported 2.
 */
namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums
{
    internal enum AnonymousAllowedState
    {
        Disabled,
        
        Enabled,

        NotSupported
    }
}
