/*
 * Computes a ContainerState flag set for each container node whose name parses as a GUID. The
 * license flag comes from the input. The SQLASit flags come from the child named after the audited
 * system id and from its Enabled attribute. The state-in-time reporting flag comes from an
 * optional child of that node. The general reporting flag comes from the container's
 * ReportingSettings node. A missing required Enabled attribute throws ArgumentException, which
 * ends the whole conversion.
 */
using System;
using System.Collections.Generic;

using Ellavan.AuditCore;
using Ellavan.Common.Sit.Configuration.NodesReader;
using Ellavan.Common.Sit.Configuration.RawConfigurationData;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    public class ContainerStateConverter : IConverter<ContainersAndLicense, IReadOnlyDictionary<ContainerKey, ContainerState>>
    {
        private readonly string _auditedSystemId;

        public ContainerStateConverter(string auditedSystemId)
        {
            _auditedSystemId = Throw.IfNullOrEmptyElseReturn(auditedSystemId);
        }

        public IReadOnlyDictionary<ContainerKey, ContainerState> Convert(ContainersAndLicense containersAndLicense)
        {
            Throw.IfNull(containersAndLicense);
            Throw.IfNull(containersAndLicense.ContainerNodes);

            var containerNodes = containersAndLicense.ContainerNodes;

            var containerStates = new Dictionary<ContainerKey, ContainerState>();

            // This works like a foreach loop over the nodes, and the enumerator is disposed by the
            // using statement.
            using (var enumerator = containerNodes.GetEnumerator())
                while(true)
                {
                    if (!enumerator.MoveNext())
                    {
                        break;
                    }

                    var containerNode = enumerator.Current;
                    // Nodes whose names are not GUIDs are skipped silently, with no entry and no
                    // exception.
                    if (!Guid.TryParse(containerNode.Name, out Guid containerId))
                    {
                        continue;
                    }

                    var containerKey = new ContainerKey(containerId);
                    // Every entry starts at None and gains flags through bitwise OR. Add throws
                    // ArgumentException if two nodes yield equal container keys.
                    containerStates.Add(containerKey, ContainerState.None);

                    if (containersAndLicense.IsLicenseValid)
                    {
                        containerStates[containerKey] |= ContainerState.LicenseIsValid;
                    }

                    using (var auditedSystemsNode = containerNode.CheckChildByName(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.Name))
                    {
                        using (var auditSourceNode = (auditedSystemsNode == null
                                   ? null
                                   : auditedSystemsNode.CheckChildByName(_auditedSystemId)))
                        {
                            // SQLASitExists tests for a child matching this audited system id.
                            if (auditSourceNode != null)
                            {
                                containerStates[containerKey] |= ContainerState.SQLASitExists;
                            }

                            // This is null when no node exists for this audited system.
                            var enabled = auditSourceNode?.CheckAttribute(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.Enabled);

                            // A node for this system has to carry an Enabled attribute; an absent
                            // node leaves the system flags unset.
                            if (auditSourceNode != null && enabled == null)
                            {
                                throw new ArgumentException($"Source '{containerKey}' should have Enabled attribute. Refer to product documentation to resolve.");
                            }

                            // A present Enabled attribute that reads false leaves SQLASitIsEnabled
                            // unset.
                            if (enabled?.GetBool() ?? false)
                            {
                                containerStates[containerKey] |= ContainerState.SQLASitIsEnabled;
                            }

                            // The StateInTimeReporting child is optional. If it is absent, or has
                            // no Enabled attribute, SITReportingIsEnabled stays unset and nothing
                            // is thrown.
                            using (var stateInTimeReportingNode = (auditSourceNode == null
                                       ? null
                                       : auditSourceNode
                                           .CheckChildByName(
                                               NodeNames.Root
                                                   .ManagedObjects
                                                   .ContainerId
                                                   .AuditedSystems
                                                   .StateInTimeReporting
                                                   .Name)))
                            {
                                var reportingEnabled = stateInTimeReportingNode == null
                                    ? null
                                    : stateInTimeReportingNode.CheckAttribute(
                                        NodeNames.Root
                                            .ManagedObjects
                                            .ContainerId
                                            .AuditedSystems
                                            .StateInTimeReporting
                                            .Enabled);

                                if (reportingEnabled?.GetBool() ?? false)
                                {
                                    containerStates[containerKey] |= ContainerState.SITReportingIsEnabled;
                                }
                            }
                        }
                    }

                    // ReportingSettings is looked up directly on the container node, not under the
                    // audited systems node.
                    using (var reportingNode = containerNode.CheckChildByName(
                               NodeNames.Root.ManagedObjects
                                   .ReportingSettings.Name))
                    {
                        var enabled = reportingNode == null
                            ? null
                            : reportingNode.CheckAttribute(
                                NodeNames.Root.ManagedObjects.ReportingSettings
                                    .Enabled);

                        // This throws both when the ReportingSettings node is missing and when it
                        // has no Enabled attribute, so every GUID-named container must have one.
                        if (enabled == null)
                        {
                            throw new ArgumentException(
                                "Azure reporting setting should have Enabled attribute. Refer to product documentation to resolve. NodeName: " +
                                containerNode.Name);
                        }

                        if (enabled.GetBool())
                        {
                            containerStates[containerKey] |= ContainerState.ReportingIsEnabled;
                        }
                    }
                }

            // For example, a valid license, a system node with Enabled true, no
            // StateInTimeReporting child and ReportingSettings Enabled false give LicenseIsValid |
            // SQLASitExists | SQLASitIsEnabled.
            return containerStates;
        }
    }
}
