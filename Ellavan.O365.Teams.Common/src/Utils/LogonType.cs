// The logon type and provider names Impersonator passes to NativeMethods.LogonUser, missing from
// the tree; they stand for the LOGON32 values NativeMethods holds (Impersonator.NativeMethods.cs).
namespace Ellavan.O365.Teams.Common.Utils
{
    internal static class LogonType
    {
        internal const int LOGON32_LOGON_INTERACTIVE = NativeMethods.LOGON32_LOGON_INTERACTIVE;
        internal const int LOGON32_LOGON_NEW_CREDENTIALS = NativeMethods.LOGON32_LOGON_NEW_CREDENTIALS;
    }

    internal static class LogonProvider
    {
        internal const int LOGON32_PROVIDER_DEFAULT = NativeMethods.LOGON32_PROVIDER_DEFAULT;
    }
}
