// Written from its implementer EmptyMeter; the original interface was lost.
namespace Ellavan.SQLA.Common.Helpers
{
    using System;

    /// <summary>
    /// Runs an action and accounts it against a number of processed objects.
    /// </summary>
    public interface IMeter : IDisposable
    {
        void Execute(Action act, int objCount);

        T Execute<T>(Func<T> func, int objCount);
    }
}
