/*
 * Kinds of ACE rows: SharedBy is 0, Permissions is 1.
 */
namespace Ellavan.O365.Teams.SIT.Management
{
    public enum ACLType
    {
        SharedBy,
        Permissions
    }
}
