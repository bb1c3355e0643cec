/*
 * Common console configuration tied to the host item it was built from, keeping its own typed
 * reference so callers get that item back through Item.
 */
using Ellavan.Spa.Common;
using System;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

namespace Ellavan.O365.Spa.Core.Configurations
{
    public class ConsoleConfiguration : CommonConfiguration<HostItemKey, HostItemConfiguration<HostItemKey>>, IConsoleConfiguration
    {
        private HostItemConfiguration<HostItemKey> item;

        public ConsoleConfiguration(IRootNode rootNode, HostItemConfiguration<HostItemKey> item, String productName) 
            : base(rootNode, item, productName)
        {
            this.item = item;
        }

        /// <summary>
        /// Differs from the other constructor only in passing a lock policy to the base.
        /// </summary>
        public ConsoleConfiguration(IRootNode rootNode, HostItemConfiguration<HostItemKey> item, String productName, ILockPolicy lockPolicy)
            : base(rootNode, item, productName, lockPolicy)
        {
            this.item = item;
        }

        public HostItemConfiguration<HostItemKey> Item
        {
            get { return item; }
        }
    }
}
