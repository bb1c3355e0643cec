/*
 * AlternateUrlType and Zone with explicit values; Zone.AllZones is 255, well outside the 0–4
 * range.
 */
namespace Ellavan.Spa.Sit.Snapshot.Entity.Enums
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
