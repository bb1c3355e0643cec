/*
 * Site collection kinds, where Admin and Personal take the implicit values 1 and 2.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Enums
{
    enum SiteCollectionType
    {
        Default = 0,

        Admin,

        Personal
    }
}
