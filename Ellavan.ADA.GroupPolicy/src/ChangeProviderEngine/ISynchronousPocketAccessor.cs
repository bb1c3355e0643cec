/*
 * Disposable accessor that reads and writes a sequence of items, with a separate Commit step.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    interface ISynchronousPocketAccessor<T> : IDisposable
    {
        IEnumerable<T> Read();

        void Write(IEnumerable<T> items);

        void Commit();
    }
}
