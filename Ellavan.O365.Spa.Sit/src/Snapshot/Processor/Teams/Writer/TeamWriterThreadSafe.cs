/*
 * Makes disposal of another team writer happen once even across threads, and can wrap consumers in
 * DisposableConsumerThreadSafeDecorator.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Team;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    partial class TeamWriterThreadSafe : ITeamWriter
    {
        readonly ITeamWriter teamWriter;
        readonly object disposeSyncRoot;
        bool wasDisposed;

        public TeamWriterThreadSafe(ITeamWriter teamWriter)
        {
            this.teamWriter = Throw.IfNullElseReturn(teamWriter, nameof(teamWriter));

            disposeSyncRoot = new object();
        }


        IDisposableConsumer<T> GetThreadSafeConsumer<T>(IDisposableConsumer<T> consumer)
        {
            var result = new DisposableConsumerThreadSafeDecorator<T>(consumer);
            return result;
        }

        /// <summary>
        /// The outer check skips the lock after disposal; the inner one stops a thread that waited
        /// on the lock from disposing the inner writer again.
        /// </summary>
        public void Dispose()
        {
            if (wasDisposed) return;
            lock (disposeSyncRoot)
            {
                if (wasDisposed) return;
                teamWriter.Dispose();
                // The flag is set after the inner Dispose returns, so if that call throws, a later
                // call tries again.
                wasDisposed = true;
            }
        }
    }
}
