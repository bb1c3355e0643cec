/*
 * Event arguments that carry the raw config-server modification itself, for handlers that read it
 * directly rather than a value built from it; set only through the constructor.
 */
using Ellavan.AuditCore;
using System;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public class SubscriptionEventArgs : EventArgs
    {
        ISubscribeModification _subscribeModification;

        public SubscriptionEventArgs(ISubscribeModification subscribeModification)
        {
            SubscribeModification = subscribeModification;
        }

        public ISubscribeModification SubscribeModification
        {
            get
            {
                return _subscribeModification;
            }
            private set
            {
                _subscribeModification = value;
            }
        }
    }
}
