using System;

namespace Ellavan.NOMBA
{
    /// <summary>
    /// Containers types flags
    /// </summary>
    [Flags]
    public enum MailboxItemType
    {
        Folder = 1,

        MailboxItem = 2,

        MailboxItemFolder = 3
    }
}
