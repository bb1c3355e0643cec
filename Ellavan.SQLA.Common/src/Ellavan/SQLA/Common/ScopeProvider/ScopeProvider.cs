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

        /// <summary>The availability group's id when IsAgMember (152 SqlTraceReader names its trace files by it).</summary>
        string GroupId { get; }
    }

    /// <summary>
    /// A scope item of a monitoring plan, as the user named it.
    /// </summary>
    public interface IItemInfo
    {
        string Name { get; }

        // What kind of item it is, as 152's event processors put it on activity records.
        ItemType ItemType { get; }

        string ItemTypeDescription { get; }

        /// <summary>The availability group's name, for an item of type AvailabilityGroup.</summary>
        string AgName { get; }
    }

    public enum ItemType
    {
        Server,
        AvailabilityGroup
    }

    public interface IScopeProvider
    {
        IItemInfo GetItem(string target);

        IItemInfo GetItem(IServer server);
    }
}
