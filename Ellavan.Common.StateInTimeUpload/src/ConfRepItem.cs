/*
 * Wraps a single item name, which defaults to an empty string when no constructor argument is
 * given.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    public class ConfRepItem : IConfRepItem
    {
        public ConfRepItem()
        {
        }

        public ConfRepItem(string name)
        {
            this.Name = name;
        }

        public string Name { get; set; } = string.Empty;
    }
}
