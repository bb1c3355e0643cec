// Written from their callers (JsonObjectConverter builds them from list items of the Document and
// Folder content types and from a list's root folder; EnumsConverter and the Altais converting
// adapter test for them before List and ListItem, as derived types): a document and a folder
// of a list. They carry nothing beyond an item's own fields.
namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    public class File : ListItem
    {
        public File(string identity, string id) : base(identity, id)
        {
        }
    }

    public class Folder : ListItem
    {
        public Folder(string identity, string id) : base(identity, id)
        {
        }
    }
}
