/*
 * Sends FileOperationForcer's log events to several components. These events are file system
 * notifications and the results of processing operation keys. Unlike the other compositors, this
 * one derives from the plain Compositor<ILog> rather than OperationServiceCoreLogCompositorBase,
 * so it implements only this ILog. Each method forwards through ExecuteActionForAllComponents with
 * its arguments unchanged.
 */
using Ellavan.Common.Sit.OperationService.Keys;
using System.IO;
using System;
using static Ellavan.Common.Sit.OperationService.Messaging.External.FileOperationForcer;

namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    using System;
    using ILog = Ellavan.Common.Sit.OperationService.Messaging.External.FileOperationForcer.ILog;
    
    
    internal class FileOperationForcerLogCompositor : Ellavan.Common.Sit.Compositor<ILog>, ILog
    {
        public FileOperationForcerLogCompositor(params ILog[] components)
            : base(components)
        {
        }

        
        /// <summary>
        /// The created and changed events both use System.IO.FileSystemEventArgs, which carries the
        /// change type, the full path and the name.
        /// </summary>
        public void HandleCreatedFileSystemEvent(System.IO.FileSystemEventArgs eventArgs)
        {
            ExecuteActionForAllComponents(x => x.HandleCreatedFileSystemEvent(eventArgs));
        }
        
        public void HandleChangedFileSystemEvent(System.IO.FileSystemEventArgs eventArgs)
        {
            ExecuteActionForAllComponents(x => x.HandleChangedFileSystemEvent(eventArgs));
        }
        
        /// <summary>
        /// RenamedEventArgs extends FileSystemEventArgs with the old full path and old name. This
        /// method takes the more specific type, so components receive both the old and the new
        /// names.
        /// </summary>
        public void HandleRenamedFileSystemEvent(System.IO.RenamedEventArgs eventArgs)
        {
            ExecuteActionForAllComponents(x => x.HandleRenamedFileSystemEvent(eventArgs));
        }
        
        public void ProcessOperationKeysFailed(System.Exception ex)
        {
            ExecuteActionForAllComponents(x => x.ProcessOperationKeysFailed(ex));
        }

        public void ProcessOperationKeySucceeded(OperationKey operationKey)
        {
            ExecuteActionForAllComponents(x => x.ProcessOperationKeySucceeded(operationKey));
        }

        /// <summary>
        /// Like ProcessOperationKeySucceeded, this reports on a single key.
        /// ProcessOperationKeysFailed, by contrast, carries only an exception.
        /// </summary>
        public void ProcessOperationKeyFailed(OperationKey operationKey, Exception ex)
        {
            ExecuteActionForAllComponents(x => x.ProcessOperationKeyFailed(operationKey, ex));
        }
    }
}
