// Written from its callers (120, 126, 171, 172): a resource handed out together with the way it is
// released. The strategy gets the resource and whether it is released by Dispose (true) or by the
// finalizer (false); Detach hands the resource over so that nothing releases it.
using System;

namespace Ellavan.Spa.Common
{
    public class CustomResourceWrapper<T> : IDisposable
    {
        private readonly T resource;
        private readonly Action<T, bool> disposeStrategy;
        private bool owns = true;

        public CustomResourceWrapper(T resource, Action<T, bool> disposeStrategy)
        {
            this.resource = resource;
            this.disposeStrategy = disposeStrategy;
        }

        ~CustomResourceWrapper()
        {
            Dispose(false);
        }

        public T Get() => resource;

        public T Detach()
        {
            owns = false;
            GC.SuppressFinalize(this);
            return resource;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!owns)
                return;
            owns = false;
            disposeStrategy?.Invoke(resource, disposing);
        }
    }
}
