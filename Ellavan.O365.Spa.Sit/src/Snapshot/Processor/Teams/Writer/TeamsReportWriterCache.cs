/*
 * Caches writers from an inner report writer. The common writer is obtained through a lazy
 * provider, and team writers are kept in a dictionary by team id, each wrapped in a team writer
 * cache. Access to the dictionary goes through a monitor lock. Once team writers have been closed,
 * any further team request fails with ObjectDisposedException. Disposal closes the team writers,
 * then the common writer, then the inner writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    internal partial class TeamsReportWriterCache : IReportWriter
    {
        public TeamsReportWriterCache(IReportWriter reportWriter) : this()
        {
            this.reportWriter = Throw.IfNullElseReturn(reportWriter, nameof(reportWriter));
        }

        private TeamsReportWriterCache()
        {
            locker = new MonitorResourceLock();
            commonWriter = new LazyInitializationDisposableProvider<ICommonWriter>(createCommonWriter);
            teamWriters = new Dictionary<int, ITeamWriter>();
        }

        public ICommonWriter GetCommonReportWriter()
        {
            throwIfDisposed();
            return commonWriter.Get();
        }

        /// <summary>
        /// Lookups are made under the lock; creation rechecks under the lock so each team
        /// id gets only one writer.
        /// </summary>
        public ITeamWriter GetTeamReportWriter(int teamId)
        {
            throwIfDisposed();
            ITeamWriter writer;
            // This fast path returns an existing writer without creating anything; for example, a
            // second request for team 5 returns the instance built by the first.
            using (new AutoLock(locker))
            {
                if (teamWriters.TryGetValue(teamId, out writer))
                {
                    return writer;
                }
            }

            addTeamReportWriter(teamId);

            using (new AutoLock(locker))
            {
                // If the team writers were closed after the add, the dictionary has been emptied,
                // so this throws ObjectDisposedException instead of a missing-key error.
                throwIfCloseTeamWriters();
                return teamWriters[teamId];
            }
        }

        private void disposeWriters()
        {
            // Team writers go first, then the common writer, and the inner writer last, since the
            // cached writers were all obtained from it.
            disposeTeamWriters();
            commonWriter.Dispose();
            reportWriter.Dispose();
        }

        private void addTeamReportWriter(int teamId)
        {
            using (new AutoLock(locker))
            {
                if (teamWriters.ContainsKey(teamId))
                {
                    return;
                }

                throwIfCloseTeamWriters();
                // The inner writer is called while the lock is held, so two threads asking for a
                // new id cannot both create a writer for it.
                teamWriters[teamId] = new TeamWriterCache(reportWriter.GetTeamReportWriter(teamId));
            }
        }

        private void disposeTeamWriters()
        {
            using (new AutoLock(locker))
            {
                if (closedTeamWriters)
                {
                    return;
                }

                try
                {
                    // Keys are copied to a list because removing entries while enumerating the
                    // dictionary's own key collection would fail.
                    foreach (int id in teamWriters.Keys.ToList())
                    {
                        teamWriters[id].Dispose();
                        teamWriters.Remove(id);
                    }
                }
                finally
                {
                    // This is set in finally so that, even if a writer's Dispose throws, no new
                    // team writers can be added; writers not yet reached stay in the dictionary.
                    closedTeamWriters = true;
                }
            }
        }

        private void throwIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(null);
            }
        }

        private void throwIfCloseTeamWriters()
        {
            if (closedTeamWriters)
            {
                throw new ObjectDisposedException(null);
            }
        }

        private ICommonWriter createCommonWriter()
        {
            return new TeamsCommonWriterCache(reportWriter.GetCommonReportWriter());
        }

        private readonly ILockPolicy locker;
        private readonly IReportWriter reportWriter;
        private readonly LazyInitializationDisposableProvider<ICommonWriter> commonWriter;
        private readonly IDictionary<int, ITeamWriter> teamWriters;
        private bool disposed;
        private bool closedTeamWriters;
    }
}
