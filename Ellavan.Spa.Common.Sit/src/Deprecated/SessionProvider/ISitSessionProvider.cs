/*
 * Declares a named Sit session in a container whose creation time and StateInTimeSessionState are
 * both writable. Server sessions can be added to it, enumerated and deleted one at a time, and the
 * whole session can be deleted.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.SessionProvider
{
    using System;
    using System.Collections.Generic;
    using Ellavan.Spa.Common.Sit.Deprecated.Common;

    public interface ISitSessionProvider
    {
        string Name { get; }

        string ContainerId { get;  }

        DateTime CreationTime { get; set; }

        StateInTimeSessionState State { get; set; }

        void Delete();

        void DeleteServerSession(IServerSessionProvider serverSessionProvider);

        IServerSessionProvider AddServerSession(IServerSessionProvider serverSessionProvider);

        IEnumerable<IServerSessionProvider> GetServerSessionProviders();
    }
}
