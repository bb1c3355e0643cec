/*
 * Builds a workflow component that runs an external process and exchanges its result through a
 * temporary file. The start info from the injected creator is wrapped in an
 * ImpersonatedProcessWorkflowComponent with the wait timeout. That component is wrapped again in a
 * FileBasedWorkflowComponentWithResult tied to the scope's id and name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.IO;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Impersonation;

namespace Ellavan.ADA.Workflow.Common
{
    public class ImpersonatedWorkflowComponentCreator : IWorkflowComponentCreator
    {
        private readonly ScopeCommonSettings scopeItemSettings;
        private readonly CommonContainerConfiguration commonConfiguration;
        private readonly IProcessInfoCreator processInfoCreator;
        private readonly TimeSpan waitTimeout;
        
        public ImpersonatedWorkflowComponentCreator(ScopeCommonSettings scopeItemSettings, CommonContainerConfiguration commonConfiguration, IProcessInfoCreator processInfoCreator, TimeSpan waitTimeout)
        {
            this.scopeItemSettings = scopeItemSettings;
            this.commonConfiguration = commonConfiguration;
            this.processInfoCreator = processInfoCreator;
            this.waitTimeout = waitTimeout;
        }
        
        public WorkflowComponent Create()
        {
            WorkflowComponent fileBasedWorkflowComponent = null;
            // Each call asks the creator for a new ProcessStartInfo, and both wrapping components
            // share that one instance.
            ProcessStartInfo processInfo = processInfoCreator.Create();

            WorkflowComponent pw;
            pw = new ImpersonatedProcessWorkflowComponent(processInfo, waitTimeout);
			
            // With ShortTermArchivePath C:\Archive and scope name Corp, this gives
            // C:\Archive\bootstrap_Corp\, a per-scope folder for the temporary file.
            string bootstrapPath = Path.Combine(commonConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath, "bootstrap_" + this.scopeItemSettings.Name + "\\");
            string path = bootstrapPath;
			#region workaround ldif connection. create temp folder for LDIF snapshot file
			if (path != null)
			{
				// The folder is created before a temporary file name is generated inside it.
				FileHelper.CreateDirectoryIfNotExists(path);
			}
				#endregion
				fileBasedWorkflowComponent = new FileBasedWorkflowComponentWithResult(
                processInfo,
                FileHelper.CreateTempFileName(bootstrapPath),
                scopeItemSettings.Id,
                pw, scopeItemSettings.Name);
            
            return fileBasedWorkflowComponent;
        }
    }
}
