/*
 * Holds the process and thread handles returned by a native process launch and offers waiting,
 * exit-code reading and termination on them. Dispose closes both handles and zeroes them, so a
 * second Dispose does nothing and a later WaitForExit or Kill throws ArgumentException.
 */
using System;
using System.ComponentModel;

using Ellavan.Common.Services.Native;

namespace Ellavan.Common.Services.Diagnostics
{
    public class NativeProcessWrapper : IDisposable
    {
        private ProcessInformation processInformation;

        internal NativeProcessWrapper(ProcessInformation processInformation)
        {
            this.processInformation = processInformation;
        }

        public int Id => this.processInformation.ProcessId;

        public void Dispose()
        {
            this.CloseHandle(this.processInformation.ThreadHandle);
            this.processInformation.ThreadHandle = IntPtr.Zero;
            this.CloseHandle(this.processInformation.ProcessHandle);
            this.processInformation.ProcessHandle = IntPtr.Zero;
        }

        private void CloseHandle(IntPtr handle)
        {
            // Zero and -1, the Win32 invalid handle value, are skipped.
            if (!IsHandleValid(handle)) 
            {
                return;
            }

            // Both a false return and an exception from the close call are ignored, so Dispose
            // itself does not throw.
            try
            {
                if (NativeApi.CloseHandle(handle)) 
                {
                    return;
                }
            }
            catch 
            {}
        }

        public bool WaitForExit(uint millisecs)
        {
            this.ValidateProcessHandle();
            // Zero is the signalled result, meaning the process ended; a timeout or a failed wait
            // returns false, and WaitForExit(0) just polls.
            return NativeApi.WaitForSingleObject(this.processInformation.ProcessHandle, millisecs) == 0;
        }

        public int GetExitCode()
        {
            // The handle is not validated here; when the native call fails a Win32Exception is
            // built from the last Win32 error, and a process still running yields the STILL_ACTIVE
            // code rather than an error.
            if (NativeApi.GetExitCodeProcess(this.processInformation.ProcessHandle, out int iExitCode))
            {
                return iExitCode;
            }

            throw new Win32Exception();
        }

        public void Kill()
        {
            this.ValidateProcessHandle();
            // Exit code UInt32.MaxValue reads back as -1 from GetExitCode; the wait then allows up
            // to 60000 ms for the process to finish.
            NativeApi.TerminateProcess(this.processInformation.ProcessHandle, UInt32.MaxValue);
            NativeApi.WaitForSingleObject(this.processInformation.ProcessHandle, 60000);
        }

        private static bool IsHandleValid(IntPtr handle)
        {
            return handle != IntPtr.Zero && handle.ToInt64() != -1L;
        }

        private void ValidateProcessHandle()
        {
            if (!IsHandleValid(this.processInformation.ProcessHandle))
            {
                throw new ArgumentException("Process may be not started");
            }
        }
    }
}
