/*
 * Passes the ISubscribeModification to ConfigurationChanged handlers; it is set once at
 * construction and exposed read-only.
 */
namespace Ellavan.DataClassification
{
    using System;
    using AuditCore;

    public class SubscriptionEventArgs : EventArgs
    {
        private ISubscribeModification m_subscribeModification;

        public SubscriptionEventArgs(ISubscribeModification subscribeModification)
        {
            this.m_subscribeModification = subscribeModification;
        }

        public ISubscribeModification SubscribeModification
        {
            get { return this.m_subscribeModification; }
        }
    }
}
