/*
 * Domain restriction mode where 0 is Unknown, so None (1) must be assigned explicitly.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Enums
{
    public enum SharingDomainRestrictionMode
    {
        Unknown = 0,
        None = 1,
        AllowList = 2,
        BlockList = 3
    }
}
