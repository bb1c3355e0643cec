/*
 * Bit flags matching the Windows SECURITY_INFORMATION values; OR them to request several
 * descriptor parts.
 */
using System;

namespace Ellavan.ADA.Common.Audit
{
    [Flags]
    public enum AuditFlags
    {
        OWNER_SECURITY_INFORMATION = 1,
        GROUP_SECURITY_INFORMATION = 2,
        DACL_SECURITY_INFORMATION = 4,
        SACL_SECURITY_INFORMATION = 8
    }
}
