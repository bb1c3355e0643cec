/*
 * A SafeHandle base whose subclasses supply the native close call, which returns a value and an
 * errno code. ReleaseHandle records both, or the exception thrown, instead of letting it escape.
 * CloseHandle closes the handle, rethrows any recorded exception wrapped in ZipException, and
 * otherwise returns the recorded value and errno.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace Ellavan.Common.Compression.Zlib.MiniZip.Core.Interop
{
    /// <summary>
    /// The base handle used to wrap native Zlib Native types void*
    /// </summary>
    public abstract class BaseSafeHandle : SafeHandle
    {
        private int _errnoCode;
        private int _returnValue;
        private Exception _exception;

        protected abstract int ReleaseHandleCore(out int errnoCode);

        protected BaseSafeHandle(IntPtr handle) : base(handle, true)
        {
            //Initialize the secure operation return value.
            _returnValue = 0; 

            //Initialize the secure operation exeption code value.
            _errnoCode = 0;
        }

        /// <summary>
        /// A zero pointer is invalid, so SafeHandle skips ReleaseHandle for handles built with
        /// IntPtr.Zero.
        /// </summary>
        public override bool IsInvalid
        {
            get { return handle == IntPtr.Zero; }
        }

        public int CloseHandle(out int errnoCode)
        {
            Close();
            // The handle has been closed, so no finalizer is needed.
            GC.SuppressFinalize(this);

            if(_exception != null)
                throw new ZipException(_exception);
            errnoCode = _errnoCode;
            return _returnValue;
        }

        protected override bool ReleaseHandle()
        {
            return ReleaseHandleInternal();
        }

        private bool ReleaseHandleInternal()
        {
            try
            {
                _returnValue = ReleaseHandleCore(out _errnoCode);
                // A release succeeds only if both the return value and the errno code are zero.
                var closedWithoutError = _returnValue == 0 && _errnoCode == 0;

                return closedWithoutError;
            }
            catch(Exception exception)
            {
                // The exception is stored, not thrown, so the release ends by returning false and
                // CloseHandle can rethrow it later.
                _exception = exception;
                return false;
            }
        }
    }
}
