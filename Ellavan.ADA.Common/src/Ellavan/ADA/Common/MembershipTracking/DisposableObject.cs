/*
 * Base for the dispose pattern: Dispose runs the managed release hook, then the unmanaged one, and
 * suppresses finalization, while subclasses override the two empty hooks.
 */
using System;

namespace Ellavan.ADA.Common.MembershipTracking
{
    public class DisposableObject : IDisposable
    {
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                ReleaseManagedResources();
            ReleaseUnManagedResources();
        }

        protected virtual void ReleaseManagedResources()
        {
        }

        protected virtual void ReleaseUnManagedResources()
        {
        }

        #endregion
    }
}
