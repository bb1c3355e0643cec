/*
 * Wraps another workflow component, by default a process component, and takes the run's result
 * from an IpcWorkflowResultStatusServer tied to a status file path rather than from the wrapped
 * component. Run adds the path to the process arguments, makes sure its directory exists, opens
 * the server, runs the wrapped component and returns the server's status. The wrapped component's
 * own result is discarded.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;

namespace Ellavan.Auditing.Workflow
{
    public class FileBasedWorkflowComponentWithResult : WorkflowComponent
    {
        private readonly WorkflowComponent _component;
        private readonly ProcessStartInfo _processInfo;
        private readonly string _statusFilePath;
        private readonly string _scopeName;

        public FileBasedWorkflowComponentWithResult(
            ProcessStartInfo processInfo,
            string statusFilePath,
            Guid componentId, 
            TimeSpan timeout,
            string scopeName) 
            : base(componentId.ToString())
        {
            _processInfo = processInfo;
            _statusFilePath = statusFilePath;
            // Built on the same ProcessStartInfo object, so the arguments that
            // AdjustProcessArguments appends in Run are the ones this component starts with.
            _component = new ProcessWorkflowComponent(processInfo, timeout);
            _scopeName = scopeName;
        }

        public FileBasedWorkflowComponentWithResult(
            ProcessStartInfo processInfo,
            string statusFilePath,
            Guid componentId,
            WorkflowComponent component,
            string scopeName) 
            : base(componentId.ToString())
        {
            _processInfo = processInfo;
            _statusFilePath = statusFilePath;
            _component = component;
            _scopeName = scopeName;
        }

        public override WorkflowComponentExecutionResult Run(ICancellationToken cancellationToken)
        {
            // Arguments are changed in place, so each call to Run appends another -ErrorCode pair
            // to the same start info.
            AdjustProcessArguments(_processInfo, _statusFilePath);

            FileHelper.CreateDirectoryIfNotExists(Path.GetDirectoryName(_statusFilePath));

            using (var statusServer = new IpcWorkflowResultStatusServer(_statusFilePath, _scopeName))
            {
                // The connection is opened before the wrapped component starts, and the status is
                // read only after its Run returns.
                statusServer.OpenConnection();
                _component.Run(cancellationToken);
                return statusServer.GetStatus();
            }
        }

        public static void AdjustProcessArguments(ProcessStartInfo processInfo, string errorFileName)
        {
            // The path is appended in quotes, so a path with spaces stays a single
            // argument.
            processInfo.Arguments = processInfo.Arguments + " -ErrorCode \"" + errorFileName + "\"";
        }
    }
}
