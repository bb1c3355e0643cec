/*
 * Produces a container's ContainerConfiguration by combining its retention period with snapshot
 * session lifetimes read from its node tree, falling back to defaults. Convert walks from the
 * container node to AuditedSystems, then to the child named by the audited system id, then to
 * SQLASit, then to SessionLifetime. The null-conditional chain turns any missing step, including a
 * missing container node, into the all-defaults result. When SessionLifetime exists, each of its
 * two minute attributes is resolved on its own, so one can be set while the other keeps its
 * default.
 */
using System;
using Ellavan.Common.Sit.Configuration.RawConfigurationData;
using Ellavan.Common.Sit.Converter;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    public class ContainerConfigurationConverter : IConverter<ContainerConfigurationRawData, ContainerConfiguration>
    {
        private readonly ContainerConfiguration _defaults;
        /// <summary>
        /// Name of the child node under AuditedSystems that holds this system's settings.
        /// </summary>
        private readonly string _auditedSystemId;

        public ContainerConfigurationConverter(string auditedSystemId, ContainerConfiguration defaults)
        {
            _auditedSystemId = auditedSystemId.IfNullOrEmptyElseReturn(nameof(auditedSystemId));
            _defaults = defaults.IfNullElseReturn(nameof(defaults));
        }

        public ContainerConfiguration Convert(ContainerConfigurationRawData containerRawData)
        {
            containerRawData.IfNull(nameof(containerRawData));

            using (var mNode =
                containerRawData.ContainerNode?.CheckChildByName(
                    Ellavan.Common.Sit.Configuration.NodesReader.NodeNames.Root.ManagedObjects.ContainerId
                        .AuditedSystems.Name))
            using (var auditedSystemNode = mNode?.CheckChildByName(_auditedSystemId))
            using (var sqlASitNode =
                auditedSystemNode?.CheckChildByName(
                    Ellavan.Common.Sit.Configuration.NodesReader.NodeNames.Root.ManagedObjects.ContainerId
                        .AuditedSystems.SQLASit.Name))
            using (var sessionLifetimeNode = sqlASitNode?.CheckChildByName(
                Ellavan.Common.Sit.Configuration.NodesReader.NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems
                    .SQLASit.SessionLifetime.Name))
            {
                if (sessionLifetimeNode == null)
                {
                    // Only the session lifetimes come from defaults here; the retention period
                    // always comes from the raw data.
                    var defaultSessionLifetimes = new ContainerConfiguration(
                        containerRawData.RetentionPeriodForAuditedData,
                        _defaults.SnapshotHistoricalSessionLifeTime, _defaults.SnapshotDatabaseZeroSessionLifeTime);

                    return defaultSessionLifetimes;
                }

                // The attribute is read as whole minutes; a missing attribute yields null through
                // the null-conditional call.
                var snapshotZeroSessionLifeTimeMinutes =
                    sessionLifetimeNode
                        .CheckAttribute(Ellavan.Common.Sit.Configuration.NodesReader.NodeNames.Root.ManagedObjects
                            .ContainerId.AuditedSystems.SQLASit.SessionLifetime
                            .SnapshotDatabaseZeroSessionLifeTimeMinutes)
                        ?.GetInt32();

                // Example: an attribute of 30 gives 30 minutes, while an absent attribute with a
                // two-hour default gives 120 minutes.
                double zeroSessionMinutes = (snapshotZeroSessionLifeTimeMinutes ??
                                             _defaults.SnapshotDatabaseZeroSessionLifeTime.TotalMinutes);

                var snapshotHistoricalSessionLifeTimeMinutes =
                    sessionLifetimeNode
                        .CheckAttribute(Ellavan.Common.Sit.Configuration.NodesReader.NodeNames.Root.ManagedObjects
                            .ContainerId.AuditedSystems.SQLASit.SessionLifetime
                            .SnapshotHistoricalSessionLifeTimeMinutes)
                        ?.GetInt32();
                // Resolved the same way as the zero-session value: the attribute's minutes if
                // present, otherwise the default's TotalMinutes.
                double historySessionMinutes;
                if (!snapshotHistoricalSessionLifeTimeMinutes.HasValue)
                {
                    historySessionMinutes = _defaults.SnapshotHistoricalSessionLifeTime.TotalMinutes;
                }
                else
                {
                    // ReSharper disable once PossibleInvalidOperationException
                    historySessionMinutes = snapshotHistoricalSessionLifeTimeMinutes.Value;
                }
                
                // Argument order matches the defaults branch: retention, then historical lifetime,
                // then zero-session lifetime, each converted back from minutes.
                return new ContainerConfiguration(containerRawData.RetentionPeriodForAuditedData,
                    TimeSpan.FromMinutes(historySessionMinutes), TimeSpan.FromMinutes(zeroSessionMinutes));
            }
        }
    }
}
