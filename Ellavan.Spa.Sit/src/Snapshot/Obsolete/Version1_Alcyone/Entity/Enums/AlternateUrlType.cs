/*
 * Alternate URL kind, implicitly numbered None 0, Internal 1, Public 2.
 */
namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums
{
    internal enum AlternateUrlType
    {
        None,

        Internal,

        Public
    }
}
