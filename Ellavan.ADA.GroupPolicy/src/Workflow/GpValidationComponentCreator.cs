/*
 * Wraps an inner workflow component creator in a validation component that runs four validators,
 * covering account time binding, account scope, tenant scope and GPMC presence. It also passes a
 * function that reads the scope's DisableValidation flag. Validators are built eagerly inside
 * Create, which also creates the system directory in the short-term archive if it is missing. The
 * flag function re-reads the group policy collector settings on each call, so a changed flag takes
 * effect without building a new component.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Validation;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.Interfaces;

namespace Ellavan.ADA.GroupPolicy.Workflow {

    /// <summary>
    /// Contains logic for Gp validation
    /// </summary>
    internal class GpValidationComponentCreator : IWorkflowComponentCreator {
        private readonly ScopeCommonSettings scopeItem;
        private readonly CommonContainerConfiguration commonConfiguration;

        private readonly IWorkflowComponentCreator innerCreator;

        public GpValidationComponentCreator(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration,
            IWorkflowComponentCreator creator) {
            this.scopeItem = scopeItem;
            this.commonConfiguration = commonConfiguration;
            this.innerCreator = creator;
        }

        public WorkflowComponent Create() {

            var validators = CreateValidators();
            var validationFunc = InitializeValidationFunc();
            return new ValidationComponentCreator(validators, validationFunc, this.innerCreator).Create();
        }


        private List<IValidator> CreateValidators() {
            var gpCollectorSettings = ReadSettings(scopeItem, commonConfiguration.CommonSettings);
            // The Kerberos service ticket binding time comes from the scope's group policy
            // collector settings as they stand when Create runs.
            var adTimeValidator = new AccountValidator(scopeItem.AccountInfo, gpCollectorSettings.KerberosServiceTicketBindingTimeInSeconds);
            var accountScopeValidator = new AccountScopeValidator(scopeItem.AccountInfo, scopeItem.Name);
            IValidator gpmcValidator = new GpmcValidator();

            // The root is the short-term archive path joined with the single-system directory name
            // formatted from the audit system id. It is created first so the tenant scope
            // validator always receives an existing directory.
            var root = Path.Combine(commonConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath, string.Format(Common.Resources.UntranslatableRes.SingleSystemDirectoryFormat, commonConfiguration.AuditSystemSettings.Id));
            if (!Directory.Exists(root)) {
                Directory.CreateDirectory(root);
            }

            // The scope id is passed in the "D" format, which is hyphenated digits with no braces.
            var tenantScopeValidator = new TenantScopeValidator(root, scopeItem.Id.ToString("D"), scopeItem.Name);

            // The list order is the order the validators are handed to ValidationComponentCreator,
            // with the GPMC check placed last.
            return new List<IValidator>() { adTimeValidator, accountScopeValidator, tenantScopeValidator, gpmcValidator };
        }

        private Func<bool> InitializeValidationFunc() {
            return EnableToDisableValidation;
        }


        protected static GpCollectorSettings ReadSettings(ScopeCommonSettings scopeItem, CommonSettings commonSettings) {
            return new GpCollectorSettingsManager(commonSettings.AuditArchive.ShortTermArchivePath, scopeItem.Name).GetSettings();
        }


        /// <summary>
        /// Delegates the initial-completion check for this scope to GpInitialCompletionManager,
        /// built from the common settings.
        /// </summary>
        public bool IsInitialCompleted() {
            var gpICompletionManager = new GpInitialCompletionManager(commonConfiguration.CommonSettings);
            return gpICompletionManager.IsInitialCompeleted(scopeItem);
        }

        /// <summary>
        /// Permit to disable validation process.
        /// </summary>
        private bool EnableToDisableValidation() {
            // Each call reads the settings again rather than caching them.
            return ReadSettings(this.scopeItem, this.commonConfiguration.CommonSettings).DisableValidation;
        }
    }
}
