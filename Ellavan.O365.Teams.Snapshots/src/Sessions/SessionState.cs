/*
 * Session states Empty, Old and New, numbered 0, 1 and 2.
 */
namespace Ellavan.O365.Teams.Snapshots.Sessions
{
    public enum SessionState
    {
        Empty,
        Old,
        New
    }
}
