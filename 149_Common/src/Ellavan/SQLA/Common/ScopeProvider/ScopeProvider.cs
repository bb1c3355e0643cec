// Written from their callers (EventWriter; 152 EventsLibrary); the original scope provider types
// were lost.
namespace Ellavan.SQLA.Common.ScopeProvider
{
    /// <summary>
    /// An audited SQL Server instance.
    /// </summary>
    public interface IServer
    {
        string Id { get; }

        string Name { get; }

        bool IsAgMember { get; }
    }

    /// <summary>
    /// A scope item of a monitoring plan, as the user named it.
    /// </summary>
    public interface IItemInfo
    {
        string Name { get; }
    }

    public interface IScopeProvider
    {
        IItemInfo GetItem(string target);

        IItemInfo GetItem(IServer server);
    }
}
