/*
 * Loads the task settings for the Active Directory, Group Policy and Exchange audited systems and
 * returns their CTaskInfo objects. The constructor accepts only those three system guids and keeps
 * them as a filter. Load asks CommonContainerConfigurationHelper for the scoped items that match
 * the filter; each item pairs a container guid and an audited system guid with a set of task
 * guids. For each task, Load uses the provider for that system and collects the TaskInfo of its
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.ActiveDirectory.Configuration;
using Ellavan.ADA.Common;
using Ellavan.ADA.Exchange;
using Ellavan.ADA.Exchange.Configuration;
using Ellavan.ADA.GroupPolicy;
using Ellavan.ADA.GroupPolicy.Configuration;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers;
namespace Ellavan.ADA.ConfigFileEngine
{
    public sealed class TaskInfoConfigServerNewSchemaStorage
    {
        /// <summary>
        /// Stored as the enumerable that was passed in, so it is enumerated once by the constructor
        /// and again by Load.
        /// </summary>
        private readonly IEnumerable<Guid> _auditedSystemGuids;

        // Constructor must restrict only loading of Exchange, Group Policy, Active Directory
        public TaskInfoConfigServerNewSchemaStorage(IEnumerable<Guid> auditedSystemGuids)
        {
            // At the moment these types of audited systems are supported.
            Guid type;
            bool changeAuditImplemented;
            // An empty sequence passes the check, and Load then passes an empty filter list.
            foreach (Guid guid in auditedSystemGuids)
            {
                type = guid;
                changeAuditImplemented = (
                    type == ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid ||
                    type == GroupPolicySettings.GroupPolicyAuditedSystemGuid ||
                    type == ExchangeSettings.ExchangAuditedSystemGuid);

                // The first guid that is not one of the three types stops construction with an
                // ArgumentException, so no instance holds a partly valid list.
                if (!changeAuditImplemented)
                {
                    throw new ArgumentException(StringTable.aaz(-1082652749));
                }
            }

            _auditedSystemGuids = auditedSystemGuids;
        }

        /// <summary>
        /// Returns one TaskInfo per task guid, in the order the helper yields containers and tasks;
        /// an empty result gives an empty list, not null.
        /// </summary>
        public IList<CTaskInfo> Load()
        {
            ActiveDirectoryCommonSettings activeDirectorySettings;
            ActiveDirectoryCommonSettings groupPolicySettings;
            ActiveDirectoryCommonSettings exchangeSettings;
            List<CTaskInfo> retVal = new List<CTaskInfo>();

            // The first and third arguments are left null, so only the audited system list narrows
            // the search.
            var foundSettings = CommonContainerConfigurationHelper.GetScopedItems(
                null,
                _auditedSystemGuids.ToList(),
                null);
            Guid containerGuid;
            Guid auditedSystemGuid;
            foreach (var scopedItem in foundSettings)
            {
                containerGuid = scopedItem.Key.Key;
                auditedSystemGuid = scopedItem.Key.Value;
                // Each task guid is read together with the container guid, because each provider
                // is built from that pair.
                foreach (Guid taskGuid in scopedItem.Value)
                {
                    // Active Directory and Group Policy are tested explicitly, each ending with
                    // continue, so a task is added only once.
                    bool isActiveDirectory = auditedSystemGuid == ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid;
                    if (isActiveDirectory)
                    {
                        activeDirectorySettings = new ActiveDirectorySettingsProvider(containerGuid, taskGuid).GetConfiguration();
                        retVal.Add(activeDirectorySettings.TaskInfo);
                        continue;
                    }

                    bool isGroupPolicy = auditedSystemGuid == GroupPolicySettings.GroupPolicyAuditedSystemGuid;
                    if (isGroupPolicy)
                    {
                        groupPolicySettings = new GroupPolicySettingsProvider(containerGuid, taskGuid).GetConfiguration();
                        retVal.Add(groupPolicySettings.TaskInfo);
                        continue;
                    }

                    // Any audited system that is neither of the two above falls through to the
                    // Exchange provider; the constructor lets only three types into the filter.
                    exchangeSettings = new ExchangeSettingsProvider(containerGuid, taskGuid).GetConfiguration();
                    retVal.Add(exchangeSettings.TaskInfo);
                }
            }

            return retVal;
        }
    }
}
