namespace Ellavan.Auditing.Services
{
    /// <summary>
    /// Missing from the tree; written from its callers and implementations in the O365 parts.
    /// </summary>
    public interface IEventBookmarkProvider
    {
        EventBookmark ProvideBookmark();
    }
}
