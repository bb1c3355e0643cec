/*
 * One session: its time, managed object name and GUID, product code and current flag; SessionId is
 * settable only within this assembly.
 */
using System;

namespace Ellavan.O365.AzureAd.StateInTime
{
    public class SessionEntity : DatabaseEntity
    {
        internal int SessionId { get; set; }

        public DateTime SessionTime { get; set; }

        public string ManagedObject { get; set; }

        public bool CurrentSession { get; set; }

        public int ProductCode { get; set; }

        public Guid ManagedObjectId { get; set; }
    }
}
