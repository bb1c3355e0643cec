namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    /// <summary>
    /// RootFolderId and ItemsCount hold whatever values they are given; the constructor sets
    /// neither.
    /// </summary>
    public class List : SiteContentObject
    {
        public List(string identity, string id) : base(identity, id)
        {
        }

        public string RootFolderId { get; set; }

        public long ItemsCount { get; set; }
    }
}
