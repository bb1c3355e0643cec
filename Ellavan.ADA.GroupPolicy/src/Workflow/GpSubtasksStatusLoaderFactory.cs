/*
 * Builds a lazy subtask status loader for one scope of the Group Policy workflow, listing the
 * three sync executables whose status it should read.
 */
using System;
using Ellavan.ADA.Workflow;
using System.Collections.Generic;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    internal class GpSubtasksStatusLoaderFactory
    {
        /// <summary>
        /// Parsed once from the shared Group Policy workflow id and reused for every loader.
        /// </summary>
        private static readonly Guid WorkflowGuid = new Guid(WorkflowsGuids.GPoliciesWorkflowId);

        public static ISubtasksStatusLoader CreateLightweightReportingStatusLoader(ScopeCommonSettings scope, Guid auditContainerId)
        {
            var executables = new List<string>();
            executables.Add("gpo-snapsync.exe");
            executables.Add("gpo-jskeysync.exe");
            executables.Add("gpo-sitconfigsync.exe");
            return new SubtasksStatusLazyLoader(scope, auditContainerId, WorkflowGuid, executables);
        }
    }
}
