/*
 * Bit flags for mailbox access rights. Each value is a distinct power of two, so rights combine
 * with bitwise OR; for example FullAccess | DeleteItem is 1 + 65536 = 65537.
 */
using System;

namespace Ellavan.O365.MailboxPermissions.Models
{
    [Flags]
    public enum MailboxAccessRight
    {
        FullAccess = 1,
        ExternalAccount = 4,
        ChangePermission = 262144, // 0x00040000
        ChangeOwner = 524288, // 0x00080000
        DeleteItem = 65536, // 0x00010000
        ReadPermission = 131072 // 0x00020000
    }
}
