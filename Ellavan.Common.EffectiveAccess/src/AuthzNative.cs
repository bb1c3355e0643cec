using System;
using System.Runtime.InteropServices;

/// <summary>
/// Written for the build: the Windows Authz API (authz.dll) calls and flags the library makes. The
/// declarations follow the callers; off Windows the DLL is absent and each call throws
/// DllNotFoundException.
/// </summary>
internal static class AuthzNative
{
    private const string AuthzDll = "authz.dll";

    [DllImport(AuthzDll, CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern bool AuthzInitializeResourceManager(AuthzResourceManagerFlags flags, IntPtr pfnDynamicAccessCheck, IntPtr pfnComputeDynamicGroups, IntPtr pfnFreeDynamicGroups, string szResourceManagerName, out IntPtr phAuthzResourceManager);

    [DllImport(AuthzDll, SetLastError = true)]
    internal static extern bool AuthzFreeResourceManager(IntPtr hAuthzResourceManager);

    /// <summary>
    /// The native fourth and fifth parameters are the expiration time pointer and the LUID; both
    /// are 8 bytes and are always passed as zero (no expiration, no identifier).
    /// </summary>
    [DllImport(AuthzDll, SetLastError = true)]
    internal static extern bool AuthzInitializeContextFromSid(AuthzContextFlags flags, IntPtr userSid, IntPtr hAuthzResourceManager, Luid expirationTime, FileTimeParts identifier, IntPtr dynamicGroupArgs, out IntPtr phAuthzClientContext);

    [DllImport(AuthzDll, SetLastError = true)]
    internal static extern bool AuthzAddSidsToContext(IntPtr hAuthzClientContext, SidAndAttributes[] sids, int sidCount, SidAndAttributes[] restrictedSids, int restrictedSidCount, out IntPtr phNewAuthzClientContext);

    [DllImport(AuthzDll, SetLastError = true)]
    internal static extern bool AuthzFreeContext(IntPtr hAuthzClientContext);

    [DllImport(AuthzDll, SetLastError = true)]
    internal static extern bool AuthzAccessCheck(AuthzAccessCheckFlags flags, IntPtr hAuthzClientContext, ref AccessRequest pRequest, IntPtr hAuditEvent, IntPtr pSecurityDescriptor, IntPtr optionalSecurityDescriptorArray, int optionalSecurityDescriptorCount, ref AccessReply pReply, IntPtr phAccessCheckResults);
}

/// <summary>AUTHZ_RM_FLAG_* values.</summary>
[Flags]
internal enum AuthzResourceManagerFlags : uint
{
    None = 0,
    NoAudit = 0x1
}

/// <summary>AuthzInitializeContextFromSid flags; None lets Authz compute the SID's groups.</summary>
[Flags]
internal enum AuthzContextFlags : uint
{
    None = 0,
    SkipTokenGroups = 2
}

/// <summary>AuthzAccessCheck flags.</summary>
[Flags]
internal enum AuthzAccessCheckFlags : uint
{
    None = 0
}
