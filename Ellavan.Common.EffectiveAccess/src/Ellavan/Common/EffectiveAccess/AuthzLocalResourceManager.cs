namespace Ellavan.Common.EffectiveAccess
{
    /// <summary>
    /// <see cref="T:Ellavan.Common.EffectiveAccess.AuthzLocalResourceManager" /> is an implementation of Authz resource manager
    /// using machine local resource management engine.
    /// </summary>
    public class AuthzLocalResourceManager : global::Ellavan.Common.EffectiveAccess.AuthzResourceManager
    {
        /// <summary>
        /// Creates a new Raw Authz resource manager using machine local resource management engine.
        /// </summary>
        /// <returns>Resource manager.</returns>
        protected override global::System.IntPtr CreateAuthzResourceManager()
        {
            // NoAudit creates the resource manager without audit generation; the handle is
            // returned raw and freed by the base class.
            if (!global::AuthzNative.AuthzInitializeResourceManager(global::AuthzResourceManagerFlags.NoAudit, global::System.IntPtr.Zero, global::System.IntPtr.Zero, global::System.IntPtr.Zero, null, out global::System.IntPtr resultIn))
            {
                global::NativeErrorHelper.ThrowLastWin32Error();
            }

            return resultIn;
        }
    }
}
