using System;
using System.Collections.Generic;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.Common.StateInTimeUpload
{
    public interface IConfRepPermissionCollection : ICollection<IConfRepPermission>
    {
        /// <summary>
        /// Identifier for the permission set as a whole, separate from its individual entries.
        /// </summary>
        Guid Id { get; set; }
    }

    public interface IConfRepPermission
    {
        long PropertyId { get; set; }
        /// <summary>
        /// Allow and deny masks are stored separately, so one entry can carry both.
        /// </summary>
        int GrantedAccessMask { get; set; }
        int GrantedDenyMask { get; set; }
        Guid ObjectGuid { get; set; }
        string Name { get; set; }
        ConfRepPropertyType Type { get; set; }
    }

    /// <summary>
    /// Class is 0 and the others are 1, 4, 8 and 256. Because Class is 0, it cannot be tested as a
    /// flag.
    /// </summary>
    public enum ConfRepPropertyType
    {
        Class = 0,
        PropertySet = 1,
        Property = unchecked(1 << 2),
        ValidatedWrite = unchecked(1 << 3),
        ExtendedRight = unchecked(1 << 8),

        // 111's kinds of permission: an extended right (a right with a Guid) is an alias; the
        // standard (no Guid), folder and send permissions are new values.
        Extended = ExtendedRight,
        Standard = unchecked(1 << 9),
        Folder = unchecked(1 << 10),
        Permission = unchecked(1 << 11)
    }
}
