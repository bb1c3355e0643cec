/*
 * Wraps an inner report writer so that each writer it returns is a thread-safe decorator, and
 * makes its own disposal run at most once across threads.
 */
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer
{
    internal class TeamsReportWriterThreadSafe : IReportWriter
    {
        public TeamsReportWriterThreadSafe(IReportWriter reportWriter)
        {
            this.reportWriter = Throw.IfNullElseReturn(reportWriter, nameof(reportWriter));
            syncDispose = new object();
        }

        public ICommonWriter GetCommonReportWriter()
        {
            // A new wrapper is built on every call; whether the inner writer returns the same
            // object each time depends on that writer.
            return new TeamsCommonWriterThreadSafe(reportWriter.GetCommonReportWriter());
        }

        public ITeamWriter GetTeamReportWriter(int teamId)
        {
            return new TeamWriterThreadSafe(reportWriter.GetTeamReportWriter(teamId));
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            // The check is repeated under the lock; disposed is set only after the inner Dispose
            // succeeds, so a throwing Dispose can be retried.
            lock (syncDispose)
            {
                if (disposed)
                {
                    return;
                }

                reportWriter.Dispose();
                disposed = true;
            }
        }

        private readonly IReportWriter reportWriter;
        private readonly object syncDispose;
        private bool disposed;
    }
}
