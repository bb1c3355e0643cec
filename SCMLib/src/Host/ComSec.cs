// Part of SCMLib, missing from the tree and written from its caller (168 ServiceHost.OnStart).
using System;
using System.Runtime.InteropServices;

namespace SCMLib.ComSec
{
    public enum RpcAuthNLevel
    {
        Default = 0,
        None = 1,
        Connect = 2,
        Call = 3,
        Pkt = 4,
        PktIntegrity = 5,
        PktPrivacy = 6
    }

    public enum RpcImpLevel
    {
        Default = 0,
        Anonymous = 1,
        Identify = 2,
        Impersonate = 3,
        Delegate = 4
    }

    [Flags]
    public enum EoAuthNCap
    {
        None = 0x0000,
        MutualAuth = 0x0001,
        StaticCloaking = 0x0020,
        DynamicCloaking = 0x0040,
        AnyAuthority = 0x0080,
        MakeFullSIC = 0x0100,
        Default = 0x0800,
        SecureRefs = 0x0002,
        AccessControl = 0x0004,
        AppID = 0x0008,
        Dynamic = 0x0010,
        RequireFullSIC = 0x0200,
        AutoImpersonate = 0x0400,
        NoCustomMarshal = 0x2000,
        DisableAAA = 0x1000
    }

    public static class NativeMethods
    {
        private const int CO_E_NOTSUPPORTED = unchecked((int)0x80004021);

        [DllImport("ole32.dll", EntryPoint = "CoInitializeSecurity")]
        private static extern int CoInitializeSecurityNative(IntPtr pVoid, int cAuthSvc, IntPtr asAuthSvc, IntPtr pReserved1, RpcAuthNLevel level, RpcImpLevel impers, IntPtr pAuthList, EoAuthNCap dwCapabilities, IntPtr pReserved3);

        /// <summary>
        /// ole32 CoInitializeSecurity; returns its HRESULT. Where ole32 is not at hand (Mono on
        /// Linux) COM security cannot be set, and a failing HRESULT is returned like any other failure.
        /// </summary>
        public static int CoInitializeSecurity(IntPtr pVoid, int cAuthSvc, IntPtr asAuthSvc, IntPtr pReserved1, RpcAuthNLevel level, RpcImpLevel impers, IntPtr pAuthList, EoAuthNCap dwCapabilities, IntPtr pReserved3)
        {
            try
            {
                return CoInitializeSecurityNative(pVoid, cAuthSvc, asAuthSvc, pReserved1, level, impers, pAuthList, dwCapabilities, pReserved3);
            }
            catch (DllNotFoundException)
            {
                return CO_E_NOTSUPPORTED;
            }
            catch (EntryPointNotFoundException)
            {
                return CO_E_NOTSUPPORTED;
            }
        }
    }
}
