/*
 * Roles start at one, so default(TeamsMemberRoleType), which is zero, matches no named role.
 */
namespace Ellavan.O365.AzureAd.ManagementApi
{
    public enum TeamsMemberRoleType
    {
        Member = 1,
        Owner = 2,
        Guest = 3

    }
}
