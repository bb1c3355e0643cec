using System;

namespace Ellavan.Common.Sit.Consumer
{
    // Lost from the decompiled tree; written from its callers (ConsumerDisposableAdapter, 060).
    /// <summary>
    /// A consumer that owns what it writes to and releases it on Dispose.
    /// </summary>
    public interface IDisposableConsumer<in T> : IConsumer<T>, IDisposable
    {
    }
}
