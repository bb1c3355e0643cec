namespace Ellavan.Common.EffectiveAccess
{
    /// <summary>
    /// <see cref="T:Ellavan.Common.EffectiveAccess.AuthzResourceManager" /> is used to manage various resources for Authz operations.
    /// </summary>
    public abstract class AuthzResourceManager : global::System.IDisposable
    {
        /// <summary>
        /// Zero means the native resource manager has not been created yet.
        /// </summary>
        private global::System.IntPtr handle = global::System.IntPtr.Zero;
        private bool disposed;

        /// <summary>
        /// Creates a new Raw Authz resource manager.
        /// </summary>
        /// <returns>Resource manager.</returns>
        protected abstract global::System.IntPtr CreateAuthzResourceManager();

        /// <summary>
        /// Indicates whether this instance was disposed.
        /// </summary>
        protected bool Disposed
        {
            get
            {
                return this.disposed;
            }
        }
        private void SetDisposed(bool value) {
            this.disposed = value;
        }

        /// <summary>
        /// Returns the handle to the native Authz Resource Manager.
        /// </summary>
        /// <returns>Resource manager.</returns>
        /// <exception cref="T:System.ObjectDisposedException">If the object was disposed.</exception>
        internal global::System.IntPtr GetHandle()
        {
            global::NativeErrorHelper.ThrowIfDisposed(this.Disposed, this.GetType().Name);
            if (this.handle == global::System.IntPtr.Zero)
            {
                this.handle = this.CreateAuthzResourceManager();
            }

            return this.handle;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the instance of the <see cref="T:Ellavan.Common.EffectiveAccess.AuthzResourceManager" /> class and
        /// optionally releases the managed resources.
        /// </summary>
        public virtual void Dispose()
        {
            if (!this.Disposed && this.handle != global::System.IntPtr.Zero)
            {
                global::AuthzNative.AuthzFreeResourceManager(this.handle);
                // The flag is set only after the free call, so a throw there leaves the object
                // undisposed.
                this.SetDisposed(true);
                global::System.GC.SuppressFinalize(this);
            }
        }
    }
}
