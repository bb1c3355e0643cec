/*
 * Abstract base that gives this assembly a native client-context handle and lets subclasses define
 * disposal.
 */
using System;

namespace Ellavan.Common.EffectiveAccess
{
    public abstract class AuthzClientContext : IDisposable
    {
        internal abstract IntPtr GetContextHandle();

        public abstract void Dispose();
    }
}
