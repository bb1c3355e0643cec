using System;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Common.Sit.Provider
{
    // The rest of LazyInitializationDisposableProvider<T>, lost from the decompiled tree; written
    // from the fields and checks of the other half.
    public partial class LazyInitializationDisposableProvider<T>
    {
        /// <summary>
        /// Disposes the instance if it was created; later Get calls throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            using (new AutoLock(_lockPolicy))
            {
                if (_isDisposed)
                    return;

                _isDisposed = true;
                if (_isInited && _instance != null)
                    _instance.Dispose();
            }
        }
    }
}
