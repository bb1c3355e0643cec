/*
 * Records what FileOperationForcer reports through its nested ILog on an ITracer supplied to the
 * constructor. Unlike the other tracers here, it does not derive from
 * OperationServiceCoreLogTracer, so it holds its own tracer field. File system notifications are
 * traced at Debug with the full path and change type, and renames also show the old path. A
 * successful run for one key is Info, and failures, whether for one key or for the whole batch,
 * are Warnings with the exception on a new line.
 */
using System;

using Ellavan.Common.Sit.Tracer;
using System.IO;
using Ellavan.Common.Sit.OperationService.Keys;


namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
    using static Ellavan.Common.Sit.OperationService.Messaging.External.FileOperationForcer;
    internal class FileOperationForcerLogTracer : ILog
    {
        private readonly ITracer tracer;
       
        public FileOperationForcerLogTracer(ITracer tracer)
        {
            // Rejecting null up front lets every method use the field without a check.
            this.tracer = tracer ?? throw new ArgumentNullException("tracer");
        }

        public void HandleCreatedFileSystemEvent(FileSystemEventArgs fileSystemEventArgs)
        {
            this.tracer.Debug(string.Format("HandleCreatedFileSystemEvent aborded: because this is Item's operation [{0}: {1}]", fileSystemEventArgs.FullPath, fileSystemEventArgs.ChangeType));
        }

        public void HandleChangedFileSystemEvent(FileSystemEventArgs fileSystemEventArgs)
        {
            this.tracer.Debug(string.Format("HandleChangedFileSystemEvent aborted: because this is Item's operation [{0}: {1}]", fileSystemEventArgs.FullPath, fileSystemEventArgs.ChangeType));
        }

        public void HandleRenamedFileSystemEvent(RenamedEventArgs fileSystemEventArgs)
        {
            // Prints the old and new full paths joined by "->", followed by the change type.
            this.tracer.Debug(string.Format("HandleRenamedFileSystemEvent processed [{0}->{1}: {2}]", fileSystemEventArgs.OldFullPath, fileSystemEventArgs.FullPath, fileSystemEventArgs.ChangeType));
        }

        public void ProcessOperationKeysFailed(Exception exception)
        {
            this.tracer.Warning(string.Format("ProcessOperationKeys has been failed: {0}{1}", Environment.NewLine, exception));
        }

        public void ProcessOperationKeySucceeded(OperationKey operationKey)
        {
            this.tracer.Info(string.Format("ProcessOperationKey has been succeeded for {0}", operationKey));
        }

        public void ProcessOperationKeyFailed(OperationKey operationKey, Exception exception)
        {            
            this.tracer.Warning(string.Format("ProcessOperationKey has been failbed for {0}{1}: {2}", operationKey, Environment.NewLine, exception));
        }
    }
}
