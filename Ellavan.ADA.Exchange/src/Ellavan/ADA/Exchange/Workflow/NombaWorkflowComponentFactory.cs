/*
 * Builds workflow components that launch the non-owner mailbox access executable. The executable's
 * path is resolved from the host process's own location. The scope-item variant runs the program
 * under the scope item's account, passing container and scope ids. The container variant runs it
 * as the current account, passing only the container id.
 */
using Ellavan.AuditCore.ConfigServer;
using Ellavan.AuditCore.Node;
using Ellavan.Auditing.Workflow;
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.Workflow;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Exchange.Workflow
{
    public static partial class NombaWorkflowComponentFactory
    {
        public static WorkflowComponent CreateScopeItemWorkflowComponent(AuditCoreHelpers.ConfigurationDataModel.ScopeCommonSettings scope, Guid containerId, TimeSpan timeout)
        {
            string executablePath = GetNonOwnerMailboxAccessExeFilePath();
            var impersonation = new Account(scope.AccountInfo.UserName);
            // The executable path is also passed, quoted, as the first argument. The GUIDs use the
            // B format, which writes them inside braces, for example -c {…} -i {…}.
            return new ImpersonatedProcessWorkflowComponent(new ProcessStartInfo(executablePath, String.Format("\"{0}\" -c {1:B} -i {2:B}", executablePath, containerId, scope.Id))
            {
                UseShellExecute = false,
                Domain = impersonation.Domain,
                UserName = impersonation.Format == AccountFormat.netbios ? impersonation.InitialAccount : impersonation.UserName,
                Password = scope.AccountInfo.Password
            }, timeout);
        }

        public static WorkflowComponent CreateContainerWorkflowComponent(AuditCoreHelpers.ConfigurationDataModel.CommonContainerConfiguration containerConfiguration, TimeSpan timeout)
        {
            string executablePath = GetNonOwnerMailboxAccessExeFilePath();
            // The container variant passes only the container id and sets no credentials.
            string arguments = "-c {0:B}";
            var componentInfo = new ProcessStartInfo(executablePath, string.Format(arguments, containerConfiguration.Id))
            {
                UseShellExecute = false
            };
            return new ProcessWorkflowComponent(componentInfo, timeout);
        }

        #region Private methods

        private static string GetNonOwnerMailboxAccessExeFilePath()
        {
            // The path goes one directory above the host executable's folder, then into the
            // non-owner folder. For a host at X\Bin\host.exe, the result is X\<folder>\<exe name>.
            string executablePath = Path.Combine(Path.Combine(Directory.GetParent(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName)).FullName, NonOwnerMailboxAccessFolderName),
                            NonOwnerMailboxAccessExeName);
            return executablePath;
        }
        #endregion
    }
}
