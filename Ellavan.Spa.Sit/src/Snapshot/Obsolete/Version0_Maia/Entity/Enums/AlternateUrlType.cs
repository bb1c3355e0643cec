/*
 * The same AlternateUrlType and Zone members and values as in Snapshot.Entity.Enums, declared as
 * separate types in this namespace.
 */
namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums
{
    enum AlternateUrlType
    {
        None = 0,
        Internal = 1, //intranet
        Public = 2 //internet
    }

    enum Zone
    {
        Default = 0,
        Intranet = 1,
        Internet = 2,
        Custom = 3,
        Extranet = 4,
        AllZones = 255
    }
}
