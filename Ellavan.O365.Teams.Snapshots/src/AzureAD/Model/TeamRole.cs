/*
 * A user's role in a team; with None at -1, Owner, Member and Guest take 0, 1 and 2.
 */
namespace Ellavan.O365.Teams.Snapshots.AzureAD.Model
{
    public enum TeamRole
    {
        None = -1,
        Owner,
        Member,
        Guest
    }
}
