using Ellavan.ADA.Common.Managedby;

namespace Ellavan.ADA.Common.Licensing.ObjectCounters
{
    public enum ObjectType
    {
        User = 0,
        LicensedMailbox = 1,
        // The name 026 uses for the same count.
        Mailbox = LicensedMailbox,
    }

    public interface IObjectsCount
    {
        /// <summary>
        /// Count can be written as well as read; ObjectType is read-only.
        /// </summary>
        int Count { get; set; }
        ObjectType ObjectType { get; }

    }
}
