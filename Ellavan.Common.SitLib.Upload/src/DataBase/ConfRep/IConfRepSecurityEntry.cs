/*
 * Read-only security entry: subject and owner-object GUIDs, an integer permission-object id and an
 * owner level.
 */
using System;
using Catalogs.SQLProvider.Use;

namespace Ellavan.Common.SitLib.Upload.DataBase.ConfRep
{
    public interface IConfRepSecurityEntry
    {
        Guid SubjectId { get; }

        Guid OwnerObjectId { get; }

        int PermissionObjectId { get; }

        int OwnerLevel { get; }

    }
}
