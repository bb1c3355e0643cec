/*
 * Event arguments carrying one ManagedObjectAccountInfo; it is set only through the constructor
 * because the setter is private. No null check is made, so whatever is passed, including null, is
 * exposed as given.
 */
using System;
namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public class ManagedObjectAccountInfoSubscriptionEventArgs : EventArgs
    {
        ManagedObjectAccountInfo _managedObjectAccountInfo;

        public ManagedObjectAccountInfoSubscriptionEventArgs(ManagedObjectAccountInfo managedObjectAccountInfo)
        {
            ManagedObjectAccountInfo = managedObjectAccountInfo;
        }

        public ManagedObjectAccountInfo ManagedObjectAccountInfo
        {
            get
            {
                return _managedObjectAccountInfo;
            }
            private set
            {
                _managedObjectAccountInfo = value;
            }
        }
    }
}
