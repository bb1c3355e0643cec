namespace Ellavan.Common.EffectiveAccess
{
    /// <summary>
    /// <see cref="T:Ellavan.Common.EffectiveAccess.AuthzSidClientContext" /> is an abstract class that represents a client context whose
    /// client is identified by one or more Sids.
    /// </summary>
    public abstract class AuthzSidClientContext : global::Ellavan.Common.EffectiveAccess.AuthzClientContext
    {
        /// <summary>
        /// Handle to the native client context.
        /// </summary>
        private global::System.IntPtr clientContextHandle;

        /// <summary>
        /// Resource manager.
        /// </summary>
        private global::Ellavan.Common.EffectiveAccess.AuthzResourceManager resourceManager;

        /// <summary>
        /// Flags used to initialize the client context.
        /// </summary>
        private global::AuthzContextFlags flags;

        /// <summary>
        /// Security Identifier.
        /// </summary>
        private global::System.Security.Principal.SecurityIdentifier sid;

        private bool disposed;

        /// <summary>
        /// Creates a new instance of <see cref="T:Ellavan.Common.EffectiveAccess.AuthzSidClientContext" /> class.
        /// </summary>
        /// <param name="resourceManager">Resource manager.</param>
        /// <param name="flags">Client context flags.</param>
        /// <param name="sid">Sid.</param>
        internal AuthzSidClientContext(global::Ellavan.Common.EffectiveAccess.AuthzResourceManager resourceManager, global::AuthzContextFlags flags, global::System.Security.Principal.SecurityIdentifier sid)
        {
            this.resourceManager = resourceManager;
            this.flags = flags;
            this.sid = sid;
        }

        /// <summary>
        /// Gets the handle of the client context.
        /// </summary>
        /// <value>The client context handle.</value>
        internal override global::System.IntPtr GetContextHandle()
        {
            global::NativeErrorHelper.ThrowIfDisposed(this.Disposed, this.GetType().Name);
            if (this.clientContextHandle == global::System.IntPtr.Zero)
            {
                this.clientContextHandle = this.CreateClientContext();
            }

            return this.clientContextHandle;
        }

        /// <summary>
        /// Add a single SID to the client context.
        /// </summary>
        /// <param name="sid">The AuthzSidAttributes object referencing the SID.</param>
        public void AddSidToContext(global::Ellavan.Common.EffectiveAccess.AuthzSidAttributes sid)
        {
            this.AddSidToContext(new global::Ellavan.Common.EffectiveAccess.AuthzSidAttributes[]
            {
                sid
            }, null);
        }

        /// <summary>
        /// Adds SIDs to the client context.
        /// </summary>
        /// <param name="sids">The list of AuthzSidAttributes objects referencing the SIDs.</param>
        /// <param name="restrictedSids">The list of AuthzSidAttributes objects referencing the restricted SIDs.</param>
        public void AddSidToContext(global::System.Collections.Generic.IEnumerable<global::Ellavan.Common.EffectiveAccess.AuthzSidAttributes> sids, global::System.Collections.Generic.IEnumerable<global::Ellavan.Common.EffectiveAccess.AuthzSidAttributes> restrictedSids = null)
        {
            global::System.Collections.Generic.List<global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle> handles = new global::System.Collections.Generic.List<global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle>();
            global::System.Collections.Generic.List<global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle> restrictedHandles = new global::System.Collections.Generic.List<global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle>();
            global::System.Collections.Generic.List<global::SidAndAttributes> sids2 = new global::System.Collections.Generic.List<global::SidAndAttributes>();
            global::System.Collections.Generic.List<global::SidAndAttributes> restrictedSids2 = new global::System.Collections.Generic.List<global::SidAndAttributes>();
            try
            {
                foreach (global::Ellavan.Common.EffectiveAccess.AuthzSidAttributes item in sids)
                {
                    // The native SID copy is added to handles straight away, so the finally block
                    // frees it even if a later item throws.
                    global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle sidHandle = global::SidMarshaller.ToGlobalHandle(item.Sid);
                    handles.Add(sidHandle);
                    sids2.Add(new global::SidAndAttributes
                    {
                        Sid = sidHandle.DangerousGetHandle(),
                        Attributes = item.Attributes
                    });
                }

                // A null restrictedSids list gives an empty restricted array with a count of zero.
                if (restrictedSids != null)
                {
                    foreach (global::Ellavan.Common.EffectiveAccess.AuthzSidAttributes item2 in restrictedSids)
                    {
                        global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle restrictedSidHandle = global::SidMarshaller.ToGlobalHandle(item2.Sid);
                        restrictedHandles.Add(restrictedSidHandle);
                        restrictedSids2.Add(new global::SidAndAttributes
                        {
                            Sid = restrictedSidHandle.DangerousGetHandle(),
                            Attributes = item2.Attributes
                        });
                    }
                }

                global::System.IntPtr newContextHandle;
                // Creates the base context first if needed, so the SIDs are added to a context
                // built from the constructor SID.
                if (!global::AuthzNative.AuthzAddSidsToContext(this.GetContextHandle(), sids2.ToArray(), sids2.Count, restrictedSids2.ToArray(), restrictedSids2.Count, out newContextHandle))
                {
                    global::NativeErrorHelper.ThrowLastWin32Error();
                }

                // If freeing the old context fails, an exception is thrown and the new context
                // handle is not stored.
                if (!global::AuthzNative.AuthzFreeContext(this.clientContextHandle))
                {
                    global::NativeErrorHelper.ThrowLastWin32Error();
                }

                this.clientContextHandle = newContextHandle;
            }
            finally
            {
                // The native SID buffers are needed only during the call, so they are freed on
                // every path.
                foreach (global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle item3 in handles)
                {
                    item3.Dispose();
                }

                foreach (global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle item4 in restrictedHandles)
                {
                    item4.Dispose();
                }
            }
        }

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
        /// Creates the client context from the SID and returns its handle.
        /// </summary>
        /// <returns>Returns a handle to the client context.</returns>
        private global::System.IntPtr CreateClientContext()
        {
            global::System.IntPtr phAuthzClientContext;
            // The SID buffer is needed only during initialization and is released when the using
            // block ends.
            using (global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle safeGlobalHandle = global::SidMarshaller.ToGlobalHandle(this.sid))
            {
                // Default LUID and expiration values are passed, with no dynamic group arguments.
                if (!global::AuthzNative.AuthzInitializeContextFromSid(this.flags, safeGlobalHandle.DangerousGetHandle(), this.resourceManager.GetHandle(), default(global::Luid), default(global::FileTimeParts), global::System.IntPtr.Zero, out phAuthzClientContext))
                {
                    global::NativeErrorHelper.ThrowLastWin32Error();
                }
            }

            return phAuthzClientContext;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the instance of the <see cref="T:Ellavan.Common.EffectiveAccess.AuthzSidClientContext" /> class and
        /// optionally releases the managed resources.
        /// </summary>
        public override void Dispose()
        {
            if (!this.Disposed && this.clientContextHandle != global::System.IntPtr.Zero)
            {
                global::AuthzNative.AuthzFreeContext(this.clientContextHandle);
                this.SetDisposed(true);
                global::System.GC.SuppressFinalize(this);
            }
        }
    }
}
