namespace Ellavan.Auditing.Services.Lists
{
    /// <summary>
    /// Missing from the tree; written from its implementations (BaseNameContainer,
    /// CompositeNameContainer): the name a list gives an item, or null when it has none.
    /// </summary>
    public interface INameContainer
    {
        string ItemName(string data);
    }
}
