/*
 * Container status that also records classification failures.
 */
using System;
using Ellavan.Spa.Common.Sit.StatusStorage;

namespace Ellavan.O365.Spa.Sit.Status
{
    interface ISpoContainerStatus: IContainerStatus
    {
        void AddClassificationContainerFailed(Exception ex);
        /// <summary>
        /// The overload with a HostItemKey ties the failure to one item; the other records it
        /// without a key.
        /// </summary>
        void AddClassificationItemFailed(Exception ex, Ellavan.Spa.Common.Core.Configurations.HostItemKey hostItemKey);
        void AddClassificationItemFailed(Exception ex);
    }
}
