/*
 * Event data carrying the health provider tied to a synchronization run whose timeout was reached.
 * The provider is stored as given and may be null.
 */
namespace Ellavan.Spa.Common.Core.Tasks
{
    using System;

    public class SynchronizeTaskTimeoutReachedEventArgs : EventArgs
    {
        #region Private Fields
        private readonly HealthProviderProxy healthProvider;
        #endregion

        #region Constructor
        public SynchronizeTaskTimeoutReachedEventArgs(HealthProviderProxy healthProvider)
        {
            this.healthProvider = healthProvider;
        }
        #endregion property

        #region Properties
        public HealthProviderProxy HealthProvider
            => this.healthProvider;
        #endregion
    }
}
