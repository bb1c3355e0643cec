/*
 * Sink that takes items one at a time or as a sequence, plus a separate Complete call.
 */
using System.Collections.Generic;

namespace Ellavan.SQLA.Sit.Snapshot.Common
{
    public interface IConsumer<T>
    {
        void Put(T instance);
        void Put(IEnumerable<T> instances);
        void Complete();
    }
}
