/*
 * Base for objects stored in a list. It adds FileRef and FileDirRef to SiteContentObject and
 * always needs both an identity and an id to be built.
 */
namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    public class ListContentObject : SiteContentObject
    {
        public ListContentObject(string identity, string id) : base(identity, id)
        {
        }

        public string FileRef { get; set; }

        public string FileDirRef { get; set; }
    }
}
