namespace Ellavan.Common.EffectiveAccess
{
    /// <summary>
    /// <see cref="T:Ellavan.Common.EffectiveAccess.AuthzEffectiveAccessManager" /> provides
    /// access to operating system native authorization capabilities allowing evaluation of
    /// effective access rights of Active Directory tree objects having specified object types.
    /// </summary>
    public sealed class AuthzEffectiveAccessManager : global::System.IDisposable
    {
        private global::Ellavan.Common.EffectiveAccess.AuthzResourceManager manager;

        /// <summary>
        /// Creates a new instance of <see cref="T:Ellavan.Common.EffectiveAccess.AuthzEffectiveAccessManager" /> class using the specified resource manager.
        /// </summary>
        /// <param name="resourceManager">Native Authz resource manager object.</param>
        public AuthzEffectiveAccessManager(global::Ellavan.Common.EffectiveAccess.AuthzResourceManager resourceManager)
        {
            this.manager = resourceManager;
        }

        /// <summary>
        /// Evaluates effective access rights of an Active Directory tree object to which the
        /// specified security principal has access rights for the specified object types.
        /// </summary>
        /// <param name="context">Security principal whose access rights to evaluate</param>
        /// <param name="securityDescriptor">Security descriptor of an object for which access rights will be evaluated for the specified security principal</param>
        /// <param name="request">Effective access rights evaluation request.</param>
        /// <returns>Effective access evaluation response.</returns>
        public global::Ellavan.Common.EffectiveAccess.EffectiveAccessResponse GetEffectiveAccess(global::Ellavan.Common.EffectiveAccess.AuthzClientContext context, global::System.Security.AccessControl.GenericSecurityDescriptor securityDescriptor, global::Ellavan.Common.EffectiveAccess.EffectiveAccessRequest request)
        {
            // Handles start null so the finally block releases only what was actually created
            // before a failure.
            global::Ellavan.Common.EffectiveAccess.SafeGlobalHandle handle = null;
            global::NativeHandleHolder<global::AccessRequest> handle2 = null;
            global::NativeHandleHolder<global::AccessReply> handle3 = null;
            // The reply is passed by reference and the native call fills in its result arrays.
            global::AccessReply value;
            global::Ellavan.Common.EffectiveAccess.EffectiveAccessResponse effectiveAccess;
            try
            {
                handle = global::SecurityDescriptorMarshaller.ToGlobalHandle(securityDescriptor);
                handle2 = global::EffectiveAccessInterop.BuildObjectTypeList(request);
                handle3 = global::EffectiveAccessInterop.BuildResultBuffers(request);
                global::AccessRequest accessRequest = handle2.GetValue();
                value = handle3.GetValue();
                // Builds the client context lazily on first use; the manager's own resource
                // manager field is not used by this call.
                if (!global::AuthzNative.AuthzAccessCheck(global::AuthzAccessCheckFlags.None, context.GetContextHandle(), ref accessRequest, global::System.IntPtr.Zero, handle.DangerousGetHandle(), global::System.IntPtr.Zero, 0, ref value, global::System.IntPtr.Zero))
                {
                    // Always throws, so effectiveAccess is assigned whenever control reaches the
                    // return.
                    ThrowLastError();
                }

                // Results are read before the finally block frees the buffers they point into.
                effectiveAccess = global::EffectiveAccessInterop.ReadEffectiveAccess(request, value);
            }
            finally
            {
                // Every buffer is freed whether or not the check or the read succeeds.
                handle?.Dispose();
                handle2?.Dispose();
                handle3?.Dispose();
            }

            return effectiveAccess;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the instance of the <see cref="T:Ellavan.Common.EffectiveAccess.AuthzEffectiveAccessManager" /> class and
        /// optionally releases the managed resources.
        /// </summary>
        public void Dispose()
        {
            global::Ellavan.Common.EffectiveAccess.AuthzResourceManager value = this.manager;
            if (value != null)
            {
                value.Dispose();
            }
        }

        /// <summary>
        /// Throws <see cref="T:System.ComponentModel.Win32Exception" /> for the last system error.
        /// </summary>
        /// <exception cref="T:System.ComponentModel.Win32Exception"><see cref="T:System.ComponentModel.Win32Exception" /></exception>
        private static void ThrowLastError()
        {
            throw new global::System.ComponentModel.Win32Exception(global::System.Runtime.InteropServices.Marshal.GetLastWin32Error());
        }
    }
}
