/*
 * Event arguments that carry one raw configuration modification unchanged to subscribers. The
 * modification is set once through the constructor and exposed read-only.
 */
using Ellavan.AuditCore;
using System;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    /// <summary>
    /// <para>Класс sobytiy podpiski
    /// Класс события подписки</para>
    /// </summary>
    public class SubscriptionEventArgs : EventArgs
    {
#region fields
        private ISubscribeModification _subscribeModification;
#endregion

#region ctor
        /// <summary>
        /// <para>Consructor of class
        /// Конструктор класса</para>
        /// </summary>
        /// <param name="subscribeModification"></param>
        public SubscriptionEventArgs(ISubscribeModification subscribeModification)
        {
            SetModification(subscribeModification);
        }
#endregion

#region properties
        public ISubscribeModification SubscribeModification
        {
            get { return this._subscribeModification; }
        }
#endregion

#region methods
        /// <summary>
        /// Private and called only from the constructor, so the modification cannot be replaced
        /// after construction.
        /// </summary>
        private void SetModification(ISubscribeModification subscribeModification)
        {
            this._subscribeModification = subscribeModification;
        }
#endregion
    }
}
