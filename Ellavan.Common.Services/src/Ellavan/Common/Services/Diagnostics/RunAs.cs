/*
 * Starts a program under the account in a ProcessStartInfo through CreateProcessWithLogonW and
 * hands back a NativeProcessWrapper that owns the new handles. Only UserName, Domain, Password,
 * LoadUserProfile, CreateNoWindow, FileName and Arguments are read; other start-info settings are
 * not passed on.
 */
using System.ComponentModel;
using System.Diagnostics;

using Ellavan.Common.Services.Native;
using Ellavan.Common.Services.Security;

namespace Ellavan.Common.Services.Diagnostics
{
    public static class RunAs
    {
        public static NativeProcessWrapper StartProcess(ProcessStartInfo startInfo)
        {

            // create standard startup info
            var startupInfo = new ProcessStartupInfo
            {
                Reserved = null,
                StdOutputHandle = new System.IntPtr(-11),
                StdInputHandle = new System.IntPtr(-12)
            };

            startupInfo.Flags &= 0x100;

            var createType = startInfo.LoadUserProfile ? LogonType2.LogonWithProfile : LogonType2.NetCredentialsOnly;

            // create flags
            var createFlags = 0u;
            if (startInfo.CreateNoWindow)
            {
                // 0x08000000 is the Win32 CREATE_NO_WINDOW creation flag.
                createFlags |= 0x08000000u;
            }

            // Create process
            if (!NativeApi.CreateProcessWithLogonW(
                startInfo.UserName,
                startInfo.Domain,
                SecureStringServices.SecureStringToString(startInfo.Password),
                (uint)createType,
                null,
                "\"" + startInfo.FileName + "\" " + startInfo.Arguments,
                createFlags,
                System.IntPtr.Zero,
                null,
                ref startupInfo,
                out ProcessInformation processInformation))
            {
                // A failed launch throws a Win32Exception built from the last Win32 error.
                throw new Win32Exception();
            }

            return new NativeProcessWrapper(processInformation);
        }
    }
}
