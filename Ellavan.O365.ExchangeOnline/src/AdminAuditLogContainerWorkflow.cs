/*
 * Runs the admin audit log subsystem for one container. It holds a named SingleInstance lock for
 * that container and wraps each scope's processing component in a tenant scope validator. The lock
 * object is created once in the constructor, claimed in TrySynchronizeExecution and disposed in
 * Leave, so Leave has to come after any claim.
 */
using Ellavan.O365.ExchangeOnline.Resources;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.ExchangeAuditServices.Validation;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.ComponentModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
namespace Ellavan.O365.ExchangeOnline
{
    public class AdminAuditLogContainerWorkflow : ExchangeOnlineContainerWokflow
    {
        #region private fields

        // Instance timeout
        private TimeSpan _timeout;
        // Self stopper instance
        private SingleInstance _noLongerThanInstance;

        #endregion

        /// <summary>
        /// The lock name joins InstanceId with the container id, as in
        /// "Local/&lt;InstanceId&gt;.&lt;containerId&gt;.NoLongerThan", so two workflows for the
        /// same container share one name and different containers get different names.
        /// </summary>
        public AdminAuditLogContainerWorkflow(Guid containerId, TimeSpan waitTimeout)
            : base(containerId, TechnicalResources.AdminAuditLogWorkflowSubsystem, waitTimeout)
        {
            // Kept because CreateWorkflowComponent hands this same timeout to every scope
            // component.
            _timeout = waitTimeout;

            _noLongerThanInstance = new SingleInstance(
                        string.Format("Local/{0}.{1}.NoLongerThan", 
                                        InstanceId, containerId)); 
        }

        protected override bool TrySynchronizeExecution()
        {
            Trace.TraceInformation("Trying to make single instance by SingleInstance-'" + _noLongerThanInstance.InstanceId + "'.");
            // The attempt's result is returned unchanged, and the trace lines around it record the
            // lock name and the outcome.
            bool result = _noLongerThanInstance.TryMakeSingleInstance(0);
            Trace.TraceInformation("SingleInstance '{0}': TryMakeSingleInstance result is '{1}'.",
                _noLongerThanInstance.InstanceId, result);
            return result;
        }

        /// <summary>
        /// Builds the pipeline for one scope: a ScopeProcessWorkflowComponent wrapped together with
        /// a validator that checks the scope against its tenant.
        /// </summary>
        protected override WorkflowComponent CreateWorkflowComponent(
            ScopeCommonSettings scopeItem)
        {
            var wc =
                new ScopeProcessWorkflowComponent(ContainerId, scopeItem.Id,
                                                  _timeout, null);

            RepositoryPathManager pathManager =
                new RepositoryPathManager(scopeItem.Id, CommonContainerConfiguration.
                                CommonSettings.AuditArchive.ShortTermArchivePath);

            AccountTenantResolver tenantResolver =
                new AccountTenantResolver(pathManager.GetCollectorPath());

            // The tenant name is resolved here, while the component is built, so any failure in
            // resolving it comes out of CreateWorkflowComponent itself.
            var tenantScopeValidator =
                new TenantScopeValidator(pathManager.GetCollectorPath(), scopeItem.Id.
                        ToString(), tenantResolver.GetTenantName(scopeItem.AccountInfo));

            return new ValidatedProcessWorkflowComponent(
                wc, new List<Auditing.Workflow.Interfaces.IValidator>() { tenantScopeValidator });
        }

        /// <summary>
        /// The field is not recreated, so this instance's lock cannot be claimed again after Leave.
        /// </summary>
        protected override void Leave()
        {
            _noLongerThanInstance.Dispose();
        }
    }
}
