/*
 * Anonymous policy levels, implicitly numbered None 0, DenyWrite 1, DenyAll 2.
 */
namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums
{
    internal enum AnonymousPolicy
    {
        None,
        
        DenyWrite,
        
        DenyAll
    }
}
