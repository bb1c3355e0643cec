/*
 * Reads the state-in-time settings of one container and audited system from the configuration
 * server and falls back to fixed defaults. The node is looked up once, on the first use of
 * StateInTimeSettingsNode. Every setting property goes through that property, so reading any
 * setting first triggers the lookup. A failed lookup is logged as a warning and leaves the node
 * null. From then on each property returns its default: Enabled false, IncrementalUpdate true,
 * ImportDays 1 and EffectivePermissions true.
 */
using System;
using System.Diagnostics;
using Ellavan.AuditCore;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class StateInTimeSettingsLoader
    {
        protected readonly IConfigServer configServer;
        protected readonly Guid containerGuid;
        protected readonly Guid auditedSystemGuid;

        /// <summary>
        /// Set after the first lookup attempt, whether it succeeded or not, so a failing or null
        /// lookup is never retried for the life of this instance.
        /// </summary>
        protected bool nodeInitialized = false;
        protected IACNode stateInTimeSettingsNode = null;

        public StateInTimeSettingsLoader(IConfigServer configServer, Guid containerGuid, Guid auditedSystemGuid)
        {
            this.configServer = configServer;
            this.containerGuid = containerGuid;
            this.auditedSystemGuid = auditedSystemGuid;
        }

        public IACNode StateInTimeSettingsNode
        {
            get
            {
                if (!nodeInitialized && stateInTimeSettingsNode == null)
                {
                    // Any exception from the lookup is swallowed, so reading a setting never
                    // throws; the defaults are used instead.
                    try
                    {
                        stateInTimeSettingsNode = EllavanAuditorNodesProvider.GetContainerStateInTimeSettingsNode(configServer, containerGuid, auditedSystemGuid);
                    }
                    catch
                    {
                        Trace.TraceWarning("Failed to create ConfigServer Node for StateInTime settings. Would use defaults for the settings");
                    }

                    nodeInitialized = true; 
                }

                return stateInTimeSettingsNode;
            }
        }

        public bool Enabled
        {
            get
            {
                if (StateInTimeSettingsNode != null)
                {
                    // Passes false as the fallback for a missing attribute, which matches the
                    // result for a null node.
                    return StateInTimeSettingsNode.GetAttributeBool(ConfigServerNames.StateInTimeEnabledAttribute, false);
                }
                return false;
            }
        }

        public bool IncrementalUpdate
        {
            get
            {
                if (StateInTimeSettingsNode != null)
                {
                    return StateInTimeSettingsNode.GetAttributeBool(ConfigServerNames.StateInTimeIncrementalUpdateAttribute, true);
                }
                return true;
            }
        }

        public int ImportDays
        {
            get
            {
                // The local shadows the field and reads the property only once; the lookup itself
                // still happens at most once per instance.
                IACNode stateInTimeSettingsNode = StateInTimeSettingsNode;
                if (stateInTimeSettingsNode != null)
                {
                    // The value comes from the export-period attribute, with 1 as the fallback.
                    return stateInTimeSettingsNode.GetAttributeInt32(ConfigServerNames.StateInTimeExportPeriodAttribute, 1);
                }
                return 1;
            }
        }

        public bool EffectivePermissions
        {
            get
            {
                IACNode stateInTimeSettingsNode = StateInTimeSettingsNode;

                if (stateInTimeSettingsNode != null)
                {
                    return stateInTimeSettingsNode.GetAttributeBool(ConfigServerNames.EffectivePermissionsAttribute, true);
                }
                return true;
            }
        }
    }
}
