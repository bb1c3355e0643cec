/*
 * Account kind, either Member or Guest; Member is zero and therefore the default.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
    public enum UserType
    {
        Member,
        Guest
    }
}
