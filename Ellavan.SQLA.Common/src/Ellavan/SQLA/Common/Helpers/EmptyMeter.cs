/*
 * Implements IMeter by running each delegate directly, ignoring objCount, with nothing to dispose.
 */
using System;

namespace Ellavan.SQLA.Common.Helpers
{
    public class EmptyMeter: IMeter
    {
        public void Dispose()
        {
            return;
        }

        public void Execute(Action act, int objCount)
        {
            act();
        }

        public T Execute<T>(Func<T> func, int objCount)
        {
            return func();
        }
    }
}
