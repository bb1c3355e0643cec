namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    /// <summary>
    /// RootFolderId and ItemsCount hold whatever values they are given; the constructor sets
    /// neither.
    /// </summary>
    public class List : SiteContentObject
    {
        /// <summary>
        /// Lost from the file; written from its callers (JsonObjectConverter, SiteCollector): the
        /// short id is the tail of the identity, as for the other site objects.
        /// </summary>
        public List(string identity) : base(identity)
        {
        }

        public List(string identity, string id) : base(identity, id)
        {
        }

        public string RootFolderId { get; set; }

        public long ItemsCount { get; set; }
    }
}
