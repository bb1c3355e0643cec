// Part of Ellavan.Helpers, missing from the tree and written from its caller (136 Program.CheckParent):
// the parent process hands its child an inheritable Windows event handle, as a number in an environment
// variable; the child waits on it to learn that it must stop.
using System;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Ellavan.Helpers
{
    public static class SharedEventHelper
    {
        public static WaitHandle GetEvent(long handle)
        {
            return new EventWaitHandle(false, EventResetMode.ManualReset)
            {
                SafeWaitHandle = new SafeWaitHandle(new IntPtr(handle), false)
            };
        }
    }
}
