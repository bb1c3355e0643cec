using System.ComponentModel;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Written from its callers (RegistryX64, AuditPolicyTuner): the system's text for an error code
    /// (a Win32 error or an HRESULT).
    /// </summary>
    public class HResultConvertToMessage
    {
        public string GetMessage(int errorCode)
        {
            return new Win32Exception(errorCode).Message;
        }
    }
}
