namespace Ellavan.Spa.Common.Sit.Deprecated.SessionProvider
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Declares one server's session within a container, identified by item name, item type and
    /// server name. It has an end time and a Delete method, and exposes its snapshots in two forms:
    /// snapshot readers and file streams.
    /// </summary>
    public interface IServerSessionProvider
    {
        string ItemName { get; }

        string ItemType { get; }

        string ServerName { get; }

        string ContainerId { get; }

        DateTime SessionEndTime { get; }

        void Delete();

        IEnumerable<ItemServerSnapshotReader> GetSystemSnapshotReaders();

        IEnumerable<SystemSnapshotFileStream> GetSystemSnapshotFileStreams();
    }
}
