// Part of the product's EllaVanLib assembly, which is missing from the tree: the mailbox operations
// that the non-owner mailbox access audit (NOMBA) records, by the names its callers use.
namespace EllaVanLib.NOMBA
{
    public enum ChangeType
    {
        Create = 0,
        Modify = 1,
        Move = 2,
        Copy = 3,
        Purge = 4,
        SendAs = 5,
        FolderBind = 6,
        FolderCopy = 7,
        FolderCreate = 8,
        FolderModify = 9,
        FolderDelete = 10,
        MailItemMove = 11,
        MailboxItemCopy = 12,
        MessageAccess = 13,
        MessageCopy = 14,
        MessageCreate = 15,
        MessageUpdate = 16,
        MessageMove = 17,
        MessageMoveToDeletedItems = 18,
        MessageSoftDelete = 19,
        MessageHardDelete = 20
    }
}
