// Written from its callers (LsaPolicy, LsaPolicyUtils): the LSA policy types were lost from this
// assembly. Standard advapi32 layouts (ntsecapi.h); here the calls fail at run time and the
// callers' own error path runs.
using System;
using System.Runtime.InteropServices;

namespace Ellavan.Common.SitLib.GroupMembers.Lsa
{
    /// <summary>
    /// Access mask for LsaOpenPolicy (POLICY_* rights).
    /// </summary>
    [Flags]
    internal enum PolicyObjectAccessRights : uint
    {
        PolicyViewLocalInformation = 0x00000001,
    }

    /// <summary>
    /// POLICY_INFORMATION_CLASS values for LsaQueryInformationPolicy.
    /// </summary>
    internal enum PolicyInformationClass
    {
        PolicyPrimaryDomainInformation = 3,
        PolicyAccountDomainInformation = 5,
        PolicyDnsDomainInformation = 12,
    }

    /// <summary>
    /// LSA_OBJECT_ATTRIBUTES; LsaOpenPolicy wants it zeroed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct LsaObjectAttributes
    {
        public int Length;
        public IntPtr RootDirectory;
        public IntPtr ObjectName;
        public uint Attributes;
        public IntPtr SecurityDescriptor;
        public IntPtr SecurityQualityOfService;
    }

    /// <summary>
    /// LSA_UNICODE_STRING: lengths in bytes, buffer not null-terminated.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct LsaUnicodeString
    {
        public ushort Length;
        public ushort MaximumLength;
        public IntPtr Buffer;
    }

    /// <summary>
    /// POLICY_ACCOUNT_DOMAIN_INFO.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct PolicyAccountDomainInfo
    {
        public LsaUnicodeString DomainName;
        public IntPtr DomainSid;
    }

    /// <summary>
    /// POLICY_PRIMARY_DOMAIN_INFO.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct PolicyPrimaryDomainInfo
    {
        public LsaUnicodeString Name;
        public IntPtr Sid;
    }

    /// <summary>
    /// POLICY_DNS_DOMAIN_INFO.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct PolicyDnsDomainInfo
    {
        public LsaUnicodeString Name;
        public LsaUnicodeString DnsDomainName;
        public LsaUnicodeString DnsForestName;
        public Guid DomainGuid;
        public IntPtr Sid;
    }
}
