/*
 * Declares two more key holders and two settings classes. RequestConfiguration and ViewScope each
 * pair a default constructor with a copy constructor that throws on null.
 */
using System;

namespace Ellavan.O365.Spa.Core.Configurations.Interfaces
{


    namespace Nodes
    {
        public static class Root
        {
            public static class CollectorsSettings
            {
                public static class SpoCollectorSettingsNode
                {
                    public static class SpoSitConfiguration
                    {
                        /// <summary>
                        /// The Spo SIT key is taken from the common Wss SIT key, so both collectors
                        /// read the same node name.
                        /// </summary>
                        public static readonly string Name = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CollectorsSettings.WssCollectorSettingsNode.WssSitConfiguration.Name;
                    }
                }
            }
        }

        public static class SharePointOnlineCollectorDaily
        {
            public static readonly string Name = "SharePointOnline";
        }
    }

    public class RequestConfiguration
    {
        /// <summary>
        /// A new instance starts with delay 1000, retry interval 1000 and 5 retries, so a fresh
        /// object is usable without a configuration.
        /// </summary>
        public RequestConfiguration()
        {
            RequestDelay = 1000;
            RetryInterval = 1000;
            RetryCount = 5;
        }

        /// <summary>
        /// A null source throws before any field is set. The three ints are copied by value, so
        /// later changes to the copy leave the source unchanged.
        /// </summary>
        public RequestConfiguration(RequestConfiguration other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            RequestDelay = other.RequestDelay;
            RetryInterval = other.RetryInterval;
            RetryCount = other.RetryCount;
        }

        public int RequestDelay { get; set; }
        public int RetryInterval { get; set; }

        public int RetryCount { get; set; }
    }


    public class ViewScope
    {
        public ViewScope()
        {
            // A new scope starts disabled. This matches default(bool), so the assignment only
            // states the default.
            Enabled = false;
        }

        /// <summary>
        /// A null source throws ArgumentNullException. Otherwise the Enabled flag is copied, and
        /// the two objects change independently afterwards.
        /// </summary>
        public ViewScope(ViewScope other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            Enabled = other.Enabled;
        }

        public bool Enabled { get; set; }
    }
}
