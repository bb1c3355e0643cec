using System;

namespace Ellavan.Common.Services.Threading
{
    // The token each source hands out. It is nested, so that the framework's CancellationToken
    // keeps its name in this namespace.
    public partial class CancellationTokenSource
    {
        private sealed class CancellationToken : ICancellationToken
        {
            private readonly ICancellationTokenSource m_source;

            public CancellationToken(ICancellationTokenSource source)
            {
                m_source = source;
            }

            public bool IsCancellationRequested
            {
                get { return m_source.IsCancellationRequested; }
            }

            public void ThrowIfCancellationRequested()
            {
                if (IsCancellationRequested)
                    throw new OperationCanceledException();
            }
        }
    }

    public partial class InterProcessCancellationTokenSource
    {
        private sealed class CancellationToken : ICancellationToken
        {
            private readonly ICancellationTokenSource m_source;

            public CancellationToken(ICancellationTokenSource source)
            {
                m_source = source;
            }

            public bool IsCancellationRequested
            {
                get { return m_source.IsCancellationRequested; }
            }

            public void ThrowIfCancellationRequested()
            {
                if (IsCancellationRequested)
                    throw new OperationCanceledException();
            }
        }
    }
}
