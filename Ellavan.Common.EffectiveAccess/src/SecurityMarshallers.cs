using System.Security.AccessControl;
using System.Security.Principal;
using Ellavan.Common.EffectiveAccess;

/// <summary>
/// Written for the build: copies a SID into native memory in its binary (self-relative) form.
/// </summary>
internal static class SidMarshaller
{
    internal static SafeGlobalHandle ToGlobalHandle(SecurityIdentifier sid)
    {
        var bytes = new byte[sid.BinaryLength];
        sid.GetBinaryForm(bytes, 0);
        return NativeMemoryMarshaller.BytesToGlobalHandle(bytes);
    }
}

/// <summary>
/// Written for the build: copies a security descriptor into native memory in its binary
/// (self-relative) form.
/// </summary>
internal static class SecurityDescriptorMarshaller
{
    internal static SafeGlobalHandle ToGlobalHandle(GenericSecurityDescriptor securityDescriptor)
    {
        var bytes = new byte[securityDescriptor.BinaryLength];
        securityDescriptor.GetBinaryForm(bytes, 0);
        return NativeMemoryMarshaller.BytesToGlobalHandle(bytes);
    }
}
