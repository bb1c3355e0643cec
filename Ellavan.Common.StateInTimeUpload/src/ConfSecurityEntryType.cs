using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.Common.StateInTimeUpload
{
    /// <summary>
    /// Values are distinct bits, 1, 2 and 4, so they can be stored as an int.
    /// </summary>
    public enum ConfSecurityEntryType : int
    {
        Inherited = 1,
        Owner = 2,
        Explicit = 4,

        // 111's kinds of entry (Exchange Online mailbox, folder and send permissions): new values.
        Allowed = 8,
        Permission = 16,
        Mixed = 32
    }
}
