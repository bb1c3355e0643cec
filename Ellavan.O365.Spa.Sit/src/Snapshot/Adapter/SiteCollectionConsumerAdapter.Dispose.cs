using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter {
    internal partial class SiteCollectionConsumerAdapter {
        /// <summary>
        /// Lost from the file; written from PutSpoMetrics and isConsumingCompleted: once every
        /// site collection has been put, the site collection count goes to the common metrics and
        /// the site collection and permission level consumers are closed, once.
        /// </summary>
        public void Dispose() {
            if (this.isConsumingCompleted)
                return;
            this.isConsumingCompleted = true;
            this.PutSpoMetrics();
            this.siteCollectionConsumer.Dispose();
            this.spoPermissionLevelWruterConsumer.Dispose();
        }
    }
}
