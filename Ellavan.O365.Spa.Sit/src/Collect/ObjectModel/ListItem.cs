/*
 * A list content object that also records its content type. Building one always needs both an
 * identity and an id.
 */
namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    public class ListItem : ListContentObject
    {
        public ListItem(string identity, string id) : base(identity, id)
        {
        }

        public string ContentType { get; set; }
    }
}
