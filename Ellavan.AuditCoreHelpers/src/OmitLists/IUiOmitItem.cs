/*
 * A single omit list entry, exposed as its string value.
 */
namespace Ellavan.AuditCoreHelpers.OmitLists
{
    public interface IUiOmitItem
    {
        string Value { get; }
    }
}
