/*
 * Identifies the item an object or change belongs to, by name only.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    public interface IConfRepItem
    {
        string Name { get; set; }
    }
}
