/*
 * Builds an ItemConfiguration from a pair of raw configuration nodes, one for the item and one for
 * its container. The item node supplies the server, the credentials, and an optional SQLASit node
 * whose child nodes and attributes override deadlock retry, snapshot type, thread count,
 * membership and cleanup settings. Whenever a node or attribute is missing, the value comes from
 * the defaults given to the constructor, and a missing account info node returns the default
 * collect configuration object unchanged. Each child node that is read is disposed through a using
 * block.
 */
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.Configuration;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Collect;
using Ellavan.SQLA.Sit.Configuration;
using RawConfigurationData = Ellavan.Common.Sit.Configuration.RawConfigurationData;
using NodesReader = Ellavan.Common.Sit.Configuration.NodesReader;

namespace Ellavan.SQLA.Sit.Manager.Configuration
{
    /// <summary>
    /// Holds no per-call state, so one instance converts any number of node pairs.
    /// </summary>
    public class ItemConfigurationConverter : IConverter<RawConfigurationData.ItemAndContainerNodesPair, ItemConfiguration>
    {
        /// <summary>
        /// Supplies every fallback value; its CollectConfiguration is read through an `as` cast to
        /// CollectConfiguration.
        /// </summary>
        readonly ItemConfiguration defaults;

        public ItemConfigurationConverter(ItemConfiguration defaults)
        {
            this.defaults = Throw.IfNullElseReturn(defaults, nameof(ItemConfiguration));
        }

        /// <summary>
        /// The item node feeds both parts of the result, while the container node is used only for
        /// shared credentials.
        /// </summary>
        public ItemConfiguration Convert(RawConfigurationData.ItemAndContainerNodesPair node)
        {
            Throw.IfNull(node, nameof(node));
            return new ItemConfiguration(
                CollectConfiguration(node.ItemNode, node.ContainerNode), CollectCollectorConfiguration(node.ItemNode));
        }

        /// <summary>
        /// A null item node or a missing account info node makes this return the defaults'
        /// CollectConfiguration instance itself rather than a copy.
        /// </summary>
        private CollectConfiguration CollectConfiguration(IACNode itemNode, IACNode containerNode)
        {
            var defaultCollectConfiguration = defaults.CollectConfiguration as CollectConfiguration;

            IACNode containerAccountInfoNode = itemNode?.CheckChildByName(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.AccountInfo.Name);
            // A using statement accepts a null resource, so the null check inside still runs
            // safely.
            using (containerAccountInfoNode)
            {
                if (containerAccountInfoNode == null)
                {
                    return defaultCollectConfiguration;
                }

                var connectInfo = new ConnectInfo();
                string server = itemNode.GetAttributeString(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.audit_item_value);
                connectInfo.Server = server;

                IACNodeAttribute defaultAccountAttribute = containerAccountInfoNode.CheckAttribute(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.AccountInfo.DefaultAccount);
                // A missing DefaultAccount attribute counts as false, so credentials then come
                // from the item's own account info node.
                if (defaultAccountAttribute != null && defaultAccountAttribute.GetBool())
                {
                    // With DefaultAccount set, the user name and password are taken from the
                    // container's account info instead of the item's.
                    using (var accountInfoContNode = containerNode.GetChildByName(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AccountInfo.Name))
                    {
                        connectInfo.UserName = accountInfoContNode.GetAttributeString(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AccountInfo.UserName);
                        connectInfo.Password = accountInfoContNode.GetAttributeString(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AccountInfo.Password);
                    }
                }
                else
                {
                    connectInfo.UserName = containerAccountInfoNode.GetAttributeString(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.AccountInfo.UserName);
                    connectInfo.Password = containerAccountInfoNode.GetAttributeString(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.AccountInfo.Password);
                }

                IACNode sqlaSitNode = itemNode.CheckChildByName(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.SQLASit.Name);
                using (sqlaSitNode)
                {
                    if (sqlaSitNode == null)
                    {
                        // Without a SQLASit node, only the deadlock values are copied from the
                        // defaults, and the debug, SIT and membership objects are passed on as
                        // shared instances.
                        connectInfo.DeadlockRetryCount = defaultCollectConfiguration.ConnectInfo.DeadlockRetryCount;
                        connectInfo.DeadlockRetryTimeout = defaultCollectConfiguration.ConnectInfo.DeadlockRetryTimeout;
                        return new CollectConfiguration(connectInfo, defaultCollectConfiguration.DebugConfiguration, defaultCollectConfiguration.SitConfiguration, defaultCollectConfiguration.MembershipConfiguration);
                    }
                    else
                    {
                        // The returned ConnectInfo is used only for its two deadlock fields, so
                        // the server and credentials built above are kept.
                        var sitOptions = DeadlockRetryMembershipConfiguration(sqlaSitNode, defaultCollectConfiguration?.ConnectInfo);

                        connectInfo.DeadlockRetryCount = sitOptions.DeadlockRetryCount;
                        connectInfo.DeadlockRetryTimeout = sitOptions.DeadlockRetryTimeout;

                        DebugConfiguration debugConfiguration = DebugConfiguration(sqlaSitNode, defaultCollectConfiguration?.DebugConfiguration);
                        // Only the default thread count is passed on, so the default SIT object's
                        // other settings are not carried into this result.
                        SitConfiguration sitConfiguration = SitConfiguration(sqlaSitNode, defaultCollectConfiguration.SitConfiguration.ThreadsCount);
                        MembershipConfiguration membershipConfiguration = MembershipConfiguration(sqlaSitNode, defaultCollectConfiguration.MembershipConfiguration);
                        return new CollectConfiguration(
                            connectInfo,
                            debugConfiguration,
                            sitConfiguration,
                            membershipConfiguration);
                    }
                }
            }
        }

        /// <summary>
        /// Each attribute falls back to its own default; for example, a node with only MaxThreads
        /// of 8 yields MaxThreads 8 with the default page size, retry count and retry timeout.
        /// </summary>
        private MembershipConfiguration MembershipConfiguration(IACNode sqlaSitNode, MembershipConfiguration defaults)
        {
            MembershipConfiguration configuration;

            using (var membershipNode = sqlaSitNode == null ? null :
                sqlaSitNode.CheckChildByName(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.SQLASit.MembershipConfiguration.Name))
            {
                if (membershipNode == null)
                {
                    configuration = defaults;
                }
                else
                {
                    int maxThreads = membershipNode.GetAttributeInt32(
                        NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.SQLASit.MembershipConfiguration.MaxThreads,
                        defaults.MaxThreads);

                    int pagesize = membershipNode.GetAttributeInt32(
                        NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.SQLASit.MembershipConfiguration.PageSize,
                        defaults.PageSize);

                    int retryCount = membershipNode.GetAttributeInt32(
                        NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.SQLASit.MembershipConfiguration.RetryCount,
                        defaults.RetryCount);

                    int retryTimeout = membershipNode.GetAttributeInt32(
                        NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.SQLASit.MembershipConfiguration.RetryTimeoutSeconds,
                        defaults.RetryTimeout);

                    configuration = new MembershipConfiguration
                    {
                        MaxThreads = maxThreads,
                        PageSize = pagesize,
                        RetryCount = retryCount,
                        RetryTimeout = retryTimeout
                    };
                }
            }

            return configuration;
        }

        /// <summary>
        /// The result sets only ThreadsCount, which comes from the attribute when the node has it
        /// and from threadCount otherwise.
        /// </summary>
        private SitConfiguration SitConfiguration(IACNode sqlaSitNode, int threadCount)
        {
            if (sqlaSitNode == null)
            {
                return new SitConfiguration
                {
                    ThreadsCount = threadCount
                };
            }

            var value = sqlaSitNode.GetAttributeInt32(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.SQLASit.ThreadsCount, threadCount);
            return new SitConfiguration
            {
                ThreadsCount = value
            };
        }

        /// <summary>
        /// sqlaSitNode is dereferenced without a null check; the only caller passes a non-null
        /// node. The integer attribute is cast to SnaphotType without a range check, so any value
        /// becomes an enum value, including one that matches no named member.
        /// </summary>
        private DebugConfiguration DebugConfiguration(IACNode sqlaSitNode, DebugConfiguration defaults)
        {
            var type = sqlaSitNode.GetAttributeInt32(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.SQLASit.SnaphotType, (int)defaults.SnaphotType);

            return new DebugConfiguration
            {
                SnaphotType = (SnaphotType)type,
            };
        }

        /// <summary>
        /// Returns the defaults' cleanup configuration instance when either the SQLASit node or its
        /// cleanup child is missing; otherwise each of the two counts falls back to its default on
        /// its own.
        /// </summary>
        private CleanSnapshotCollectorConfiguration CollectCollectorConfiguration(IACNode itemNode)
        {

            using (IACNode sqlaSitNode = itemNode?.CheckChildByName(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.SQLASit.Name))
            {
                if (sqlaSitNode == null)
                {
                    return defaults.CleanCollectorConfiguration;
                }

                using (IACNode cleanSnapshotCollectorConfigNode = sqlaSitNode.CheckChildByName(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.SQLASit.CleanSnapshotCollectorConfiguration.Name))
                {
                    if (cleanSnapshotCollectorConfigNode == null)
                    {
                        return defaults.CleanCollectorConfiguration;
                    }

                    var keepFailSnapshotCount = cleanSnapshotCollectorConfigNode.GetAttributeInt32(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.SQLASit.CleanSnapshotCollectorConfiguration.KeepFailSnapshotCount, defaults.CleanCollectorConfiguration.KeepFailSnapshotCount);
                    var keepFailDirectoryCount = cleanSnapshotCollectorConfigNode.GetAttributeInt32(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.SQLASit.CleanSnapshotCollectorConfiguration.KeepFailDirectoryCount, defaults.CleanCollectorConfiguration.KeepFailDirectoryCount);

                    return new CleanSnapshotCollectorConfiguration(keepFailSnapshotCount, keepFailDirectoryCount);
                }
            }
        }

        /// <summary>
        /// Returns the defaults object itself when the deadlock retry node is missing. Otherwise a
        /// new ConnectInfo carries only the count and timeout, each falling back to its default
        /// when its attribute is missing.
        /// </summary>
        private ConnectInfo DeadlockRetryMembershipConfiguration(IACNode sqlaSitNode, ConnectInfo defaults)
        {
            using (IACNode deadlockRetryNode = sqlaSitNode == null ? null : sqlaSitNode.CheckChildByName(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.SQLASit.DeadlockRetryConfiguration.Name))
            {
                if (deadlockRetryNode == null)
                {
                    return defaults;
                }

                var count = deadlockRetryNode.GetAttributeInt32(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.SQLASit.DeadlockRetryConfiguration.Count, defaults.DeadlockRetryCount);
                var timeout = deadlockRetryNode.GetAttributeInt32(NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.SQLASit.DeadlockRetryConfiguration.TimeoutSeconds, defaults.DeadlockRetryTimeout);

                return new ConnectInfo { DeadlockRetryCount = count, DeadlockRetryTimeout = timeout };
            }
        }
    }
}
