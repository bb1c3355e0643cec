namespace Ellavan.Auditing.Services.Lists
{
    /// <summary>
    /// Missing from the tree; written from its implementation (BaseOmitContainer). The same
    /// interface stands in 011 under Ellavan.ADA.Common.EllavanLists for the ADA parts.
    /// </summary>
    public interface IOmitContainer
    {
        bool Contains(string data);

        bool Contains(string type, string property);
    }
}
