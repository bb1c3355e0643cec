/*
 * Assembles a validation workflow component. Create gathers validators from the overridable
 * CreateValidators, pairs them with a callback that reports whether validation is disabled, and
 * passes both with the wrapped creator to ValidationComponentCreator. The default validators check
 * the account, its scope permissions, tenant scope data kept in a per-audit-system folder of the
 * short-term archive, and tombstone lifetime against the retention period. Collector settings are
 * read from the archive by scope name each time they are needed.
 */
using Ellavan.AuditCoreHelpers;
using Ellavan.ADA.Workflow.Common;

namespace Ellavan.ADA.DirSyncMatcher.Workflow
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Ellavan.ADA.Common;
    using Ellavan.ADA.Common.Validation;
    using Ellavan.ADA.Workflow;
    using Ellavan.Auditing.Workflow;
    using Ellavan.Auditing.Workflow.Interfaces;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

    public class AdValidationComponentCreator : IWorkflowComponentCreator
    {
        #region Fields

        protected readonly ScopeCommonSettings scopeItem;

        protected readonly CommonContainerConfiguration commonConfiguration;

        /// <summary>
        /// Inner creator handed on to ValidationComponentCreator; all three fields are protected so
        /// subclasses can build their own validators from them.
        /// </summary>
        protected readonly IWorkflowComponentCreator componentCreator;

        #endregion

        public AdValidationComponentCreator(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration, IWorkflowComponentCreator componentCreator)
        {
            this.scopeItem = scopeItem;
            this.commonConfiguration = commonConfiguration;
            this.componentCreator = componentCreator;
        }

        public WorkflowComponent Create()
        {
            var validators = CreateValidators();
            var validationSettingsProvider = CreateValidationSettingsProvider();
            return new ValidationComponentCreator(validators, validationSettingsProvider, componentCreator).Create();
        }

        protected Func<bool> CreateValidationSettingsProvider()
        {
            // A delegate is returned rather than a value, so DisableValidation is read from the
            // settings each time the callback is invoked, not once when the component is built.
            return this.ReadDisableValidationSetting;
        }

        protected virtual List<IValidator> CreateValidators()
        {
            // Settings supply the Kerberos ticket binding time for the account validator and the
            // LTA threshold days for the tombstone validator.
            var settings = ReadSettings(scopeItem, commonConfiguration.CommonSettings);
            var accountValidator = new AccountValidator(scopeItem.AccountInfo, settings.KerberosServiceTicketBindingTimeInSeconds);
            var permissionValidator = new AccountScopeValidator(scopeItem.AccountInfo, scopeItem.Name);
            var tombstoneValidator = new TombstoneLifetimeValidator(scopeItem.AccountInfo, scopeItem.Name, commonConfiguration.CommonSettings.AuditArchive.RetentionPeriodForAuditedData, settings.LTAThresholdDays);

            // For example, an audit system Id of 7 gives a folder named DirSyncMatcher_7 under the
            // short-term archive path.
            var path = Path.Combine(commonConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath, string.Format("DirSyncMatcher_{0}", commonConfiguration.AuditSystemSettings.Id));

            // The folder is created when absent, so TenantScopeValidator receives a path that
            // exists.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            var xmlValidator = new TenantScopeValidator(path, scopeItem.Id.ToString("D"), scopeItem.Name);
            return new List<IValidator> { accountValidator, permissionValidator, xmlValidator, tombstoneValidator };
        }

        protected static AdCollectorSettings ReadSettings(ScopeCommonSettings scopeItem, CommonSettings commonSettings)
        {
            // A fresh settings manager is built on every call, keyed by the archive path and the
            // scope name.
            var settingsManager = new AdCollectorSettingsManager(commonSettings.AuditArchive.ShortTermArchivePath, scopeItem.Name);
            var settings = settingsManager.GetSettings();
            return settings;
        }

        private bool ReadDisableValidationSetting()
        {
            return ReadSettings(scopeItem, commonConfiguration.CommonSettings).DisableValidation;
        }
    }
}
