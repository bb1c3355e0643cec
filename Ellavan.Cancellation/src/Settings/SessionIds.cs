// Lost types of Ellavan.Cancellation, written from their callers (Program, CollectionConfiguration,
// DataCollector): the session ids of the collector's own sessions that the previous run stored in the
// configuration node, so that their audit rows are skipped.
using System;
using Ellavan.AuditCore;

namespace Ellavan.Cancellation.Settings
{
    internal enum SessionIdKeys
    {
        Current,
        Oci,
        Xml,
    }

    internal class SessionIds : IDisposable
    {
        private readonly IACNode node;

        internal SessionIds(IACNode node)
        {
            this.node = node;
        }

        internal long GetLast() => node.GetAttributeInt64("LastSessionId", 0);

        internal long GetLastUnified() => node.GetAttributeInt64("LastUnifiedSessionId", 0);

        internal long GetOci() => node.GetAttributeInt64("OciSessionId", 0);

        public void Dispose()
        {
            ((IDisposable)node)?.Dispose();
        }
    }
}
