/*
 * Builds a status loader for the Active Directory reporting subtasks of one scope and container.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Management;
using System;

namespace Ellavan.ADA.Workflow
{
    public class AdSubtasksStatusLoaderFactory
    {
        /// <summary>
        /// Parsed once from the reporting subsystem constant and shared by every loader this
        /// factory creates.
        /// </summary>
        private static readonly Guid ReportingTasksSubsystemId = new Guid( ManagementConstants.ActiveDirectoryReportingSubsystemGuid );

        public static ISubtasksStatusLoader CreateLightweightReportingStatusLoader( ScopeCommonSettings itemSettings, Guid containerId )
        {
            // Qualified names of three further subsystems, handed to the lazy loader along with
            // the reporting subsystem id.
            var additionalMmcSubsystems = new System.Collections.Generic.List<string>
            {
                Data.ReportPaths.ReportPathManager.QualifiedName,
                Ellavan.Auditing.Reporting.Reports.ReportManager.QualifiedName,
                Ellavan.ADA.Reporting.ReportingWriter.QualifiedName
            };
            return new SubtasksStatusLazyLoader( itemSettings, containerId, ReportingTasksSubsystemId, additionalMmcSubsystems );
        }
    }
}
