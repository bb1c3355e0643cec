namespace Ellavan.Common.Services.Diagnostics
{
    /// <summary>
    /// dwLogonFlags of CreateProcessWithLogonW (LOGON_WITH_PROFILE, LOGON_NETCREDENTIALS_ONLY).
    /// </summary>
    internal enum LogonType2 : uint
    {
        LogonWithProfile = 1,
        NetCredentialsOnly = 2
    }
}
