/*
 * Sets process-wide COM security defaults through CoInitializeSecurity, with no security
 * descriptor and identify-level impersonation, and turns a failed HRESULT into an exception. COM
 * accepts this call only once per process and before marshalling begins, so a second or late call
 * fails and throws here.
 */
using System;
using System.Runtime.InteropServices;

namespace UAVRServer
{
    public class ComInitializeHelper
    {
        public static void InitializeCOMSecurity()
        {
            // A service count of -1 lets COM pick the authentication services. The null pointers
            // mean no descriptor, no service list and no per-service authentication info.
            int comResult = CoInitializeSecurity(IntPtr.Zero,
                                                 -1,
                                                 IntPtr.Zero,
                                                 IntPtr.Zero,
                                                 EOLE_AUTHENTICATION_CAPABILITIES.EOAC_NONE,
                                                 RPC_C_IMP_LEVEL.RPC_C_IMP_LEVEL_IDENTIFY,
                                                 IntPtr.Zero,
                                                 EAUTHN_LEVEL.LEVEL_NONE,
                                                 IntPtr.Zero);
            // Only negative HRESULTs are failures; zero and positive success codes pass.
            if (comResult < 0)
                Marshal.ThrowExceptionForHR(comResult);
        }

        private enum EOLE_AUTHENTICATION_CAPABILITIES
        {
            EOAC_NONE = 0
        }

        private enum RPC_C_IMP_LEVEL
        {
            RPC_C_IMP_LEVEL_IDENTIFY = 2
        }

        private enum EAUTHN_LEVEL
        {
            LEVEL_NONE = 72
        }

        [DllImport("ole32.dll")]
        static extern int CoInitializeSecurity(IntPtr pSecDesc, 
                                               int cAuthSvc, 
                                               IntPtr asAuthSvc, 
                                               IntPtr pReserved1, 
                                               EOLE_AUTHENTICATION_CAPABILITIES dwAuthnCapabilities, 
                                               RPC_C_IMP_LEVEL dwImpLevel, 
                                               IntPtr pAuthList, 
                                               EAUTHN_LEVEL dwAuthnLevel, 
                                               IntPtr pReserved2);
    }
}
