/*
 * Builds a DatabaseConfiguration for one container and one audited system from a tree of IACNode
 * objects, layering node attributes over a supplied DatabaseConfiguration of defaults. Convert
 * first derives the container key and item keys, then reads connection settings from the
 * reporting-settings child. It then walks a chain of optional children (audited systems, the
 * audited system id, SQLASit, database configuration) and hands the last of them to four section
 * readers. Each reader looks up its own child: when that lookup yields null, the matching defaults
 * object is used whole; otherwise each attribute is read with the default value as its fallback.
 * Every node opened along the way is disposed by a using block once its values have been read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.AuditCore;
using Ellavan.Common.Sit.Configuration.NodesReader;
using Ellavan.Common.Sit.Configuration.RawConfigurationData;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Database.Configuration;
using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    /// <summary>
    /// The only state is the three readonly fields, and Convert never changes them, so one instance
    /// can convert several containers for the same audited system.
    /// </summary>
    public class ContainerDatabaseConverter : IConverter<ContainerDatabaseConfigurationData, DatabaseConfiguration>
    {
        /// <summary>
        /// Source of every fallback: whole sections when a child node lookup yields null, single
        /// values when an attribute is passed its default, and the ProductCode of every
        /// UploadConfiguration, which is never read from a node.
        /// </summary>
        readonly DatabaseConfiguration _defaults;
        /// <summary>
        /// Supplies the item nodes of a container; Convert calls it once with the container node
        /// and turns each returned node into an ItemKey.
        /// </summary>
        readonly Func<IACNode, ICollection<IACNode>> _getItemsFromContainer;
        /// <summary>
        /// Used as a child node name under the audited-systems node, which selects the branch the
        /// database settings are read from.
        /// </summary>
        readonly string _auditedSystemId;

        public ContainerDatabaseConverter(string auditedSystemId, DatabaseConfiguration defaults, Func<IACNode, ICollection<IACNode>> getItemsFromContainer)
        {
            // Arguments go through the Throw helpers before being stored; the id uses the
            // null-or-empty variant, the other two the null variant.
            _auditedSystemId = Throw.IfNullOrEmptyElseReturn(auditedSystemId, "auditedSystemId");
            _defaults = Throw.IfNullElseReturn(defaults, "defaults");
            _getItemsFromContainer = Throw.IfNullElseReturn(getItemsFromContainer, "getItemsFromContainer");
        }

        public DatabaseConfiguration Convert(ContainerDatabaseConfigurationData configurationData)
        {
            // configurationData and its ContainerNode are dereferenced without checks, so both
            // must be non-null.
            var containerRoot = configurationData.ContainerNode;
            var containerId = containerRoot.GetAttributeString(NodeNames.Root.ManagedObjects.ContainerId.ContainerName);
            // The container node's name must be a Guid string; otherwise the Guid constructor
            // throws FormatException before any settings are read.
            var containerKey = new ContainerKey(new Guid(containerRoot.Name));
            // ToList runs the query here, so every item node name is parsed as a Guid during
            // Convert; each ItemKey gets the audit_item_value attribute, with the node name passed
            // as its default, plus the container key built above.
            var items = _getItemsFromContainer(configurationData.ContainerNode)
                .Select(itemNode => new ItemKey(new Guid(itemNode.Name), itemNode.GetAttributeString(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.audit_item_value, itemNode.Name), containerKey))
                .ToList();

            ConnectionConfiguration connectionConfiguration;
            // This child is fetched with GetChildByName and used without a null check, unlike the
            // optional children below; it is disposed right after GetConnectionConfiguration has
            // copied its values.
            using (var reportSettingsNode = containerRoot.GetChildByName(NodeNames.Root.ManagedObjects.ContainerId.ReportingSettings.Name))
                connectionConfiguration = GetConnectionConfiguration(reportSettingsNode, configurationData);

            UploadConfiguration uploadConfiguration;
            BulkImportSettings bulkImportSettings;
            DeadlockRetryConfiguration deadLockZeroRetryConfiguration;
            DeadlockRetryConfiguration deadLockHistoricalRetryConfiguration;
            // Each ?. passes null downward, so if any level of this chain yields null, every
            // deeper variable is null too; using accepts null and skips disposal, and each reader
            // below then falls back to defaults. Example: with no SQLASit child, all four sections
            // come from _defaults and only containerId comes from the node.
            using (var containerNode = containerRoot.CheckChildByName(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.Name))
            using (var auditedSystemNode = containerNode?.CheckChildByName(_auditedSystemId))
            using (var sqasitNode = auditedSystemNode?.CheckChildByName(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.Name))
            using (var databaseConfigurationNode = sqasitNode?.CheckChildByName(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.Name))
            {
                // All four reads must stay inside this scope because the node is disposed when it
                // closes; their order among themselves does not matter, since each looks up its
                // own child.
                uploadConfiguration = GetUploadConfiguration(databaseConfigurationNode, containerId);
                bulkImportSettings = GetBulkImportSettings(databaseConfigurationNode);
                deadLockZeroRetryConfiguration = this.GetZeroTransactionRetryConfiguration(databaseConfigurationNode);
                deadLockHistoricalRetryConfiguration = GetHistoricalTransactionRetryConfiguration(databaseConfigurationNode);
            }

            // Constructor order differs from read order: bulk import settings come first, the
            // upload configuration second.
            return new DatabaseConfiguration(bulkImportSettings, uploadConfiguration, items, connectionConfiguration, deadLockZeroRetryConfiguration, deadLockHistoricalRetryConfiguration);
        }

        /// <summary>
        /// Enabled and Database always come from the node, DatabaseVersion and SqlServerInstance
        /// always from the common connection configuration; only authentication mode, user name and
        /// password depend on the UseDefault attribute.
        /// </summary>
        ConnectionConfiguration GetConnectionConfiguration(IACNode reportSettingsNode, ContainerDatabaseConfigurationData configurationData)
        {
            var reportEnabled = reportSettingsNode.GetAttributeBool(NodeNames.Root.ManagedObjects.ContainerId.ReportingSettings.Enabled);
            var reportInstance = reportSettingsNode.GetAttributeString(NodeNames.Root.ManagedObjects.ContainerId.ReportingSettings.Database);
            var reportUseDefault = reportSettingsNode.GetAttributeBool(NodeNames.Root.ManagedObjects.ContainerId.ReportingSettings.UseDefault);
            var reportInstanceVersion = configurationData.CommonDatabaseConnectionConfiguration.DatabaseVersion;
            // When UseDefault is true, the node's WindowsAuthentication, Password and UserName
            // attributes are not read at all; the three common values replace them together.
            var reportAuthentication = reportUseDefault ? configurationData.CommonDatabaseConnectionConfiguration.WindowsAuthentication : reportSettingsNode.GetAttributeBool(NodeNames.Root.ManagedObjects.ContainerId.ReportingSettings.WindowsAuthentication);
            var reportPassword = reportUseDefault ? configurationData.CommonDatabaseConnectionConfiguration.Password : reportSettingsNode.GetAttributeString(NodeNames.Root.ManagedObjects.ContainerId.ReportingSettings.Password);
            var reportUsername = reportUseDefault ? configurationData.CommonDatabaseConnectionConfiguration.UserName : reportSettingsNode.GetAttributeString(NodeNames.Root.ManagedObjects.ContainerId.ReportingSettings.UserName);
            
            // The node's Database attribute and the shared SqlServerInstance are passed as
            // separate arguments.
            return new ConnectionConfiguration(reportEnabled, reportAuthentication, reportUsername, reportInstance, configurationData.CommonDatabaseConnectionConfiguration.SqlServerInstance, reportPassword, reportInstanceVersion);
        }

        /// <summary>
        /// databaseConfigurationNode is null when the chain in Convert broke off; ?. then yields a
        /// null upload node and the default branch runs.
        /// </summary>
        UploadConfiguration GetUploadConfiguration(IACNode databaseConfigurationNode, string containerId)
        {
            UploadConfiguration uploadConfiguration;

            using (var uploadConfigurationNode = databaseConfigurationNode?.CheckChildByName(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.UploadConfiguration.Name))
            {
                if (uploadConfigurationNode == null)
                {
                    // A new object is built from the default fields instead of reusing
                    // _defaults.UploadConfiguration, which lets containerId come from the
                    // container node.
                    uploadConfiguration = new UploadConfiguration(_defaults.UploadConfiguration.ProductCode, containerId, _defaults.UploadConfiguration.HiddenObjectsMaxCount, _defaults.UploadConfiguration.HiddenSegmentsCountDivisor, _defaults.UploadConfiguration.BulkInsertConstraintCheckMode, _defaults.UploadConfiguration.MaxDatabaseIdValue, _defaults.UploadConfiguration.ConnectionTimeout, _defaults.UploadConfiguration.OperationTimeout, _defaults.UploadConfiguration.ValidateDatabasePeriod, _defaults.UploadConfiguration.DbLockStatus);
                }
                else
                {
                    var hideCounts = uploadConfigurationNode.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.UploadConfiguration.HiddenObjectsMaxCount, _defaults.UploadConfiguration.HiddenObjectsMaxCount);
                    var hiddenSegmentsCountDivisor = uploadConfigurationNode.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.UploadConfiguration.HiddenSegmentsCountDivisor, _defaults.UploadConfiguration.HiddenSegmentsCountDivisor);
                    var bulkInsertConstraintCheckMode = uploadConfigurationNode.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.UploadConfiguration.BulkInsertConstraintCheckMode, _defaults.UploadConfiguration.BulkInsertConstraintCheckMode);
                    var maxDatabaseIdValue = uploadConfigurationNode.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.UploadConfiguration.MaxDatabaseIdValue, _defaults.UploadConfiguration.MaxDatabaseIdValue);
                    // Both timeout attributes are read as whole numbers and passed on as ints
                    // without any unit conversion.
                    var connectionTimeout = uploadConfigurationNode.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.UploadConfiguration.ConnectionTimeoutSeconds, _defaults.UploadConfiguration.ConnectionTimeout);
                    var operationTimeout = uploadConfigurationNode.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.UploadConfiguration.OperationTimeoutSeconds, _defaults.UploadConfiguration.OperationTimeout);
                    // The attribute is in whole minutes, and the default TimeSpan is truncated to
                    // whole minutes for the fallback. A 90-second default becomes 1 minute when
                    // the node exists but lacks the attribute, while the default branch above
                    // keeps 90 seconds.
                    var validateDatabasePeriod = TimeSpan.FromMinutes(uploadConfigurationNode.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.UploadConfiguration.ValidateDatabasePeriodMinutes, (int)_defaults.UploadConfiguration.ValidateDatabasePeriod.TotalMinutes));
                    // The int is cast to LockStatus without a range check, so any stored number,
                    // whether or not it is a defined member, ends up in the result.
                    var dbLockStatus = (LockStatus)uploadConfigurationNode.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.UploadConfiguration.DbLockStatus, (int)_defaults.UploadConfiguration.DbLockStatus);
                    // ProductCode comes from the defaults in both branches and is never read from
                    // the node.
                    uploadConfiguration = new UploadConfiguration(_defaults.UploadConfiguration.ProductCode, containerId, hideCounts, hiddenSegmentsCountDivisor, bulkInsertConstraintCheckMode, maxDatabaseIdValue, connectionTimeout, operationTimeout, validateDatabasePeriod, dbLockStatus);
                }
            }

            return uploadConfiguration;
        }

        /// <summary>
        /// With no bulk-import child, the defaults instance itself is returned rather than a new
        /// object; otherwise seven counts are read, each falling back to the matching default.
        /// </summary>
        BulkImportSettings GetBulkImportSettings(IACNode databaseConfigurationNode)
        {
            BulkImportSettings bulkSettings;

            using (var bulkImportSettingsNode = databaseConfigurationNode?.CheckChildByName(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.BulkImportSettings.Name))
            {
                if (bulkImportSettingsNode == null)
                {
                    bulkSettings = _defaults.BulkImportSettings;
                }
                else
                {
                    var cconfSecurityAclMaxBulkSizeunts = bulkImportSettingsNode.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.BulkImportSettings.ConfSecurityAclMaxBulkSize, _defaults.BulkImportSettings.ConfSecurityAclMaxBulkSize);
                    var confSecurityAclBulkCount = bulkImportSettingsNode.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.BulkImportSettings.ConfSecurityAclBulkCount, _defaults.BulkImportSettings.ConfSecurityAclBulkCount);
                    var confObjectsMaxBulkSize = bulkImportSettingsNode.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.BulkImportSettings.ConfObjectsMaxBulkSize, _defaults.BulkImportSettings.ConfObjectsMaxBulkSize);
                    var confObjectsBulkCount = bulkImportSettingsNode.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.BulkImportSettings.ConfObjectsBulkCount, _defaults.BulkImportSettings.ConfObjectsBulkCount);
                    var confSecurityObjectsBulkCount = bulkImportSettingsNode.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.BulkImportSettings.ConfSecurityObjectsBulkCount, _defaults.BulkImportSettings.ConfSecurityObjectsBulkCount);
                    var subjectOnObjectBulkCount = bulkImportSettingsNode.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.BulkImportSettings.SubjectOnObjectBulkCount, _defaults.BulkImportSettings.SubjectOnObjectBulkCount);
                    var confSubjectMembershipBulkCount = bulkImportSettingsNode.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.BulkImportSettings.ConfSubjectMembershipBulkCount, _defaults.BulkImportSettings.ConfSubjectMembershipBulkCount);
                    // Arguments follow the order of the reads above, including the oddly named
                    // first variable.
                    bulkSettings = new BulkImportSettings(cconfSecurityAclMaxBulkSizeunts, confSecurityAclBulkCount, confObjectsMaxBulkSize, confObjectsBulkCount, confSecurityObjectsBulkCount, subjectOnObjectBulkCount, confSubjectMembershipBulkCount);
                }
            }

            return bulkSettings;
        }

        /// <summary>
        /// Looks up DeadlockRetryConfiguration and then its ZeroSession child; a null at either
        /// step returns the shared default object.
        /// </summary>
        DeadlockRetryConfiguration GetZeroTransactionRetryConfiguration(IACNode databaseConfigurationNode)
        {
            DeadlockRetryConfiguration deadLockZeroRetryConfiguration;

            using (var deadlockRetryConfiguration = databaseConfigurationNode?.CheckChildByName(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.DeadlockRetryConfiguration.Name))
            using (var zeroSessionDeadlockRetryConfiguration = deadlockRetryConfiguration?.CheckChildByName(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.DeadlockRetryConfiguration.ZeroSession.Name))
            {
                if (zeroSessionDeadlockRetryConfiguration == null)
                {
                    deadLockZeroRetryConfiguration = this._defaults.ZeroSessionDeadlockRetryConfiguration;
                }
                else
                {
                    var deadlockZeroRetryCount = zeroSessionDeadlockRetryConfiguration.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.DeadlockRetryConfiguration.ZeroSession.Count, this._defaults.ZeroSessionDeadlockRetryConfiguration.Count);
                    // The delay attribute is in whole seconds. A default Delay of 2.5 seconds
                    // truncates to 2 for the fallback, while the default branch keeps 2.5.
                    var deadlockZeroRetryDelaySeconds = zeroSessionDeadlockRetryConfiguration.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.DeadlockRetryConfiguration.ZeroSession.DelaySeconds, (int)this._defaults.ZeroSessionDeadlockRetryConfiguration.Delay.TotalSeconds);
                    deadLockZeroRetryConfiguration = new DeadlockRetryConfiguration(deadlockZeroRetryCount, TimeSpan.FromSeconds(deadlockZeroRetryDelaySeconds));
                }
            }

            return deadLockZeroRetryConfiguration;
        }
    
        /// <summary>
        /// Same shape as the zero-session reader but for HistoricalSession; the
        /// DeadlockRetryConfiguration parent is looked up again here, so Convert opens and disposes
        /// it twice.
        /// </summary>
        DeadlockRetryConfiguration GetHistoricalTransactionRetryConfiguration(IACNode databaseConfigurationNode)
        {
            DeadlockRetryConfiguration deadLockHistoricalRetryConfiguration;

            using (var deadlockRetryConfiguration = databaseConfigurationNode?.CheckChildByName(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.DeadlockRetryConfiguration.Name))
            using (var historicalSessionDeadlockRetryConfiguration = deadlockRetryConfiguration?.CheckChildByName(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.DeadlockRetryConfiguration.HistoricalSession.Name))
            {
                if (historicalSessionDeadlockRetryConfiguration == null)
                {
                    deadLockHistoricalRetryConfiguration = this._defaults.HistoricalSessionDeadlockRetryConfiguration;
                }
                else
                {
                    var deadlockHistoricalRetryCount = historicalSessionDeadlockRetryConfiguration.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.DeadlockRetryConfiguration.HistoricalSession.Count, this._defaults.HistoricalSessionDeadlockRetryConfiguration.Count);
                    // Same whole-second truncation as the zero-session delay: a default of 1.9
                    // seconds falls back to 1.
                    var deadlockHistoricalRetryDelaySeconds = historicalSessionDeadlockRetryConfiguration.GetAttributeInt32(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.SQLASit.DatabaseConfiguration.DeadlockRetryConfiguration.HistoricalSession.DelaySeconds, (int)this._defaults.HistoricalSessionDeadlockRetryConfiguration.Delay.TotalSeconds);
                    deadLockHistoricalRetryConfiguration = new DeadlockRetryConfiguration(deadlockHistoricalRetryCount, TimeSpan.FromSeconds(deadlockHistoricalRetryDelaySeconds));
                }
            }

            return deadLockHistoricalRetryConfiguration;
        }
    }
}
