/*
 * Hands out the user omit list and the path omit list.
 */
namespace Ellavan.AuditCoreHelpers.OmitLists
{
    public interface IUiOmitListManager
    {
        IUiOmitList GetUserOmitList();
        IUiOmitList GetPathOmitList();
    }
}
