/*
 * Loads the common container configurations of an audited system and can drop scopes that are
 * flagged as duplicates. Read(auditedSystem) finds the container ids scoped to that system and
 * reads each one through Read(containerId, auditedSystemId). That method builds the configuration
 * with CommonContainerConfigurationProvider. When the reader was built with loadDuplicateItems set
 * to false, it also runs RemoveDuplicateScopes on the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.ADA.StorageAuditConfiguration;
using Ellavan.AuditCore;
using Ellavan.AuditCore.ConfigServer.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.Common.Snapshot
{
    public class ContainerConfigurationReader
    {
        private readonly bool loadDuplicateItems;

        public ContainerConfigurationReader(bool loadDuplicateItems = true) { this.loadDuplicateItems = loadDuplicateItems; }

        public IEnumerable<CommonContainerConfiguration> Read(Guid auditedSystem) { return ReadAll(auditedSystem); }

        private IEnumerable<CommonContainerConfiguration> ReadAll(Guid auditedSystem)
        {
            var list = new List<CommonContainerConfiguration>();
            // Collects distinct container ids, so a container listed under several scoped items is
            // read once. HashSet enumeration order is unspecified, so the order of the returned
            // list is too.
            var hashSet = new HashSet<Guid>();

            var keyValuePairList =
                CommonContainerConfigurationHelper.GetScopedItems(
                    null, new[] { auditedSystem });

            foreach (var kvPair in keyValuePairList)
            {
                hashSet.Add(kvPair.Key.Key);
            }

            foreach (var guid in hashSet)
            {
                list.Add(Read(guid, auditedSystem));
            }
            return list;
        }

        public CommonContainerConfiguration Read(Guid containerId, Guid auditedSystemId)
        {
            var config = new CommonContainerConfigurationProvider(containerId, auditedSystemId).GetConfiguration();
            if (!loadDuplicateItems)
                RemoveDuplicateScopes(config);
            return config;
        }

        private void RemoveDuplicateScopes(CommonContainerConfiguration config)
        {
            var path = Path.Combine(config.CommonSettings.AuditArchive.ShortTermArchivePath,
                $"{config.AuditSystemSettings.Id}");

            // Without the audited system's folder under the short-term archive path, no scope is
            // checked and the configuration stays as loaded.
            if (!Directory.Exists(path)) return;

            // Walks backwards so RemoveAt does not shift entries not yet visited. For example,
            // with 3 scopes and index 1 removed, index 0 is still reached unchanged.
            for (int i = config.ScopeCommonSettings.Count - 1; i >= 0; i--)
            {
                var scopeSettings = config.ScopeCommonSettings[i];
                var validator = new TenantScopeValidator(path, guid: scopeSettings.Id.ToString(), name: scopeSettings.Name);

                // Only a DuplicateItemException removes the scope; any other exception from
                // Validate is swallowed and the scope is kept.
                try
                {
                    validator.Validate();
                }
                catch (DuplicateItemException)
                {
                    config.ScopeCommonSettings.RemoveAt(i);
                }
                catch (Exception) { }
            }
        }

    }
}
