// Written from its caller (SqlaSnapshotCollectorHost) and the interface the collector takes
// (ICollectConsumer): the consumer a SQL Server snapshot collection writes into, lost from
// Ellavan.SQLA.Sit.Manager. It writes the snapshot archive of 153 (SnapshotArchiveWriter) in the
// collection's temporary directory; the Windows principals and their relations go to the server
// part of the archive.
using System;
using Ellavan.SQLA.Sit.Collect;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot;
using Ellavan.SQLA.Sit.Snapshot.Common;
using Ellavan.SQLA.Sit.Snapshot.Writer;
using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;

namespace Ellavan.SQLA.Sit.Manager.Collect
{
    internal sealed class CollectConsumer : ICollectConsumer
    {
        private readonly SnapshotArchiveWriter writer;
        private readonly object sync = new object();
        private IDisposableConsumer<WsPrincipal> principals;
        private IDisposableConsumer<WsRelation> relations;

        public CollectConsumer(string directory, CancellationToken cancellationToken)
        {
            writer = new SnapshotArchiveWriter(directory, cancellationToken);
        }

        public IServerWriter GetServerWriter() => writer.ServerWriter();

        public IDatabaseWriter GetDatabaseWriter(int dbId) => writer.GetDatabaseWriter(dbId);

        public void Put(WsPrincipal principal)
        {
            lock (sync)
            {
                if (principals == null)
                    principals = writer.ServerWriter().GetWsPrincipalsConsumer();
                principals.Put(principal);
            }
        }

        public void Put(WsRelation relation)
        {
            lock (sync)
            {
                if (relations == null)
                    relations = writer.ServerWriter().GetWsMembershipConsumer();
                relations.Put(relation);
            }
        }

        /// <summary>Ends the principals and relations; a kind that got no item is written empty.</summary>
        public void Complete()
        {
            lock (sync)
            {
                (principals ?? writer.ServerWriter().GetWsPrincipalsConsumer()).Complete();
                (relations ?? writer.ServerWriter().GetWsMembershipConsumer()).Complete();
                principals = null;
                relations = null;
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                principals?.Dispose();
                relations?.Dispose();
            }
            writer.Dispose();
        }
    }

    /// <summary>The collector's status reports passed on to the collect log (SqlaSnapshotCollectorHost).</summary>
    internal sealed class CollectedLogWrapperStatus : ICollectStatus
    {
        private readonly Ellavan.Common.Sit.Collect.ICollectLog log;

        public CollectedLogWrapperStatus(Ellavan.Common.Sit.Collect.ICollectLog log)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public void AddCollectError(string error) => log.CollectErrorHasOccured(error);

        public void AddCollectWarning(string warning) => log.CollectWarningHasOccured(warning);
    }
}
