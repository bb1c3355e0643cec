/*
 * Security data for a captured object. It holds an ACL, made of a Guid id and a get-only list of
 * entries, and the descriptor as a string. Each entry links one security principal to a permission
 * collection and carries a ConfSecurityEntryType.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.Common.StateInTimeUpload
{
    public interface IConfRepSecurityObject : IConfRepObject, IConfRepObjectInfo
    {
        IConfRepSecurityValue Security { get; }
        string SecurityDescriptor { get; }
    }

    public interface IConfRepSecurityValue
    {
        Guid AclId { get; set; }
        IList<IConfRepSecurityEntry> SecurityEntries { get; }
    }

    public interface IConfRepSecurityEntry
    {
        SecurityPrincipal SecurityPrincipal { get; }
        IConfRepPermissionCollection Permissions { get; }
        ConfSecurityEntryType Type { get; set; }
    }
}
