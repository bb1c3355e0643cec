/*
 * Owns a token handle and closes it through NativeApi.CloseHandle when released; zero and -1 count
 * as invalid and are not released.
 */
namespace Ellavan.Common.Services.Native
{
    using Microsoft.Win32.SafeHandles;
    using System;

    public class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeTokenHandle(IntPtr handle) : base(true)
        {
            SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            NativeApi.CloseHandle(handle);
            return true;
        }
    }
}
