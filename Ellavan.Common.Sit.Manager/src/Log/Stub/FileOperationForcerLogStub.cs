/*
 * Implements FileOperationForcer's nested ILog with methods that do nothing, so file system events
 * and operation-key results passed to it are dropped. FileOperationForcerLogTracer is the
 * counterpart that writes the same calls to an ITracer.
 */
using System;

using Ellavan.Common.Sit.OperationService.Keys;
using System.IO;

namespace Ellavan.Common.Sit.Manager.Log.Stub
{
    using static Ellavan.Common.Sit.OperationService.Messaging.External.FileOperationForcer;
    public class FileOperationForcerLogStub : ILog
    {
        public void HandleChangedFileSystemEvent(FileSystemEventArgs args)
        {
        }

        public void HandleCreatedFileSystemEvent(FileSystemEventArgs args)
        {
        }

        public void HandleRenamedFileSystemEvent(RenamedEventArgs args)
        {
        }

        public void ProcessOperationKeySucceeded(OperationKey operationKey)
        {
        }

        public void ProcessOperationKeysFailed(Exception exception)
        {
        }

        public void ProcessOperationKeyFailed(OperationKey operationKey, Exception exception)
        {
        }
    }
}
