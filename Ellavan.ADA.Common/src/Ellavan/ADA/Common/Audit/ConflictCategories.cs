/*
 * Bit flags for conflict categories; each nonzero member is its own power of two, so several
 * combine with OR.
 */
using System;

namespace Ellavan.ADA.Common.Audit
{
    [Flags]
    public enum ConflictCategories
    {
        None = 0,
        MaximumLogSize = 2,
        RetentionMethod = 4,
        AccountManagement = 8,
        DirectoryServiceAccess = 16,
        ManageAuditing = 32,
        AuditLogonEvents = 64
    }
}
