// Written from its caller (ClassificationSourceSelector.StartSafely) and the interface it implements
// (149's IMeter): the meter that times the classification client's calls, lost from the tree. Kept in
// this assembly because its log is the CollectLogger of 153, which 149 does not reference.
using System;
using System.Diagnostics;
using Ellavan.SQLA.Common.LogUtils;

namespace Ellavan.SQLA.Common.Helpers
{
    /// <summary>
    /// Runs each action, adding its time and object count to the totals; Dispose writes the totals
    /// to the log.
    /// </summary>
    internal sealed class RuntimeMeter : IMeter
    {
        private readonly CollectLogger logger;
        private readonly string name;
        private long elapsedMs;
        private long calls;
        private long objects;

        public RuntimeMeter(CollectLogger logger, string name)
        {
            this.logger = logger;
            this.name = name;
        }

        public void Execute(Action act, int objCount)
        {
            Execute<object>(() => { act(); return null; }, objCount);
        }

        public T Execute<T>(Func<T> func, int objCount)
        {
            var sw = Stopwatch.StartNew();
            try
            {
                return func();
            }
            finally
            {
                elapsedMs += sw.ElapsedMilliseconds;
                calls++;
                objects += objCount;
            }
        }

        public void Dispose()
        {
            logger.Debug(string.Format("{0}: {1} calls, {2} objects in {3} ms", name, calls, objects, elapsedMs));
        }
    }
}
