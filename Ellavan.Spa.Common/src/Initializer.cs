// Written from its callers (147's and 126's snapshot writers): the product's one-time initializer of
// Ellavan.Spa.Common.Initializer, missing from the tree. The routine runs on the first Initialize
// call only, checked twice around a lock; a routine that throws is run again by the next call.
using System;

namespace Ellavan.Spa.Common.Initializer
{
    public interface IInitializer
    {
        void Initialize();
    }

    public class DoubleLockInitializer : IInitializer
    {
        private readonly Action routine;
        private readonly object sync = new object();
        private volatile bool initialized;

        public DoubleLockInitializer(Action routine)
        {
            this.routine = Ellavan.Common.Sit.Throw.IfNullElseReturn(routine, nameof(routine));
        }

        public void Initialize()
        {
            if (initialized)
                return;

            lock (sync)
            {
                if (initialized)
                    return;

                routine();
                initialized = true;
            }
        }
    }
}
