/*
 * Event data carrying a single host item key, which is set in the constructor and read back
 * through InstanceKey.
 */
using System;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.Spa.Sit.Container.SitServiceManager
{
    internal class HostItemKeyEventArgs : EventArgs
    {
        private readonly HostItemKey _instanceKey;

        public HostItemKeyEventArgs(HostItemKey instanceKey)
        {
            _instanceKey = instanceKey;
        }

        public HostItemKey InstanceKey => _instanceKey;
    }
}
