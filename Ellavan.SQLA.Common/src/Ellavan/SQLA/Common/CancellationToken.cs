// Part of Ellavan.SQLA.Common, missing from the tree and written from its callers (HostServiceProvider;
// 152 SqlTraceReader, ServerTraceCollector, TraceCollector): the stop request a SQL collect task hands its
// readers, over the framework's token.
using System;
using System.Threading;

namespace Ellavan.SQLA.Common
{
    public sealed class CancellationToken
    {
        private readonly System.Threading.CancellationToken _token;

        public CancellationToken(System.Threading.CancellationToken token)
        {
            _token = token;
        }

        public bool IsCancellationRequested => _token.IsCancellationRequested;

        public WaitHandle WaitHandle => _token.WaitHandle;

        /// <summary>Throws OperationCanceledException once a stop was requested.</summary>
        public void ThrowIfCancellationRequested()
        {
            _token.ThrowIfCancellationRequested();
        }
    }
}
