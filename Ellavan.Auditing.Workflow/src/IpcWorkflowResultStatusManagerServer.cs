/*
 * Reads the status file under a machine-wide named mutex built from its path, so only one holder
 * at a time has it open. The constructor creates the mutex. OpenConnection waits for the mutex and
 * then opens the file read-only, and GetStatus then rewinds and reads one item. Dispose closes the
 * file and releases the mutex. GetStatus throws InvalidOperationException until OpenConnection has
 * run.
 */
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;
using System;
using System.IO;
using System.Threading;

namespace Ellavan.Auditing.Workflow
{
    public class IpcWorkflowResultStatusManagerServer : IDisposable
    {
        private string _path;
        private FileStream _file;
        private readonly Mutex factUniqueMutex;

        public IpcWorkflowResultStatusManagerServer(string path)
        {
            this._path = path;
            // Dots are removed from the path before it becomes part of the mutex name.
            var mutexName = SynchronizationHelper.CreateGlobalWaitHandleName(path.Replace(".", string.Empty));
            this.factUniqueMutex = SynchronizationHelper.CreateAllowEveryoneMutex(mutexName);
        }

        public void OpenConnection()
        {
            const int bufferSize = 4096;

            // Blocks until the mutex is obtained, even if the file is already open.
            SynchronizationHelper.WaitOneAbandonSafe(factUniqueMutex);

            if (_file == null)
                this._file = new FileStream(this._path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, bufferSize, FileOptions.None);
        }

        public WorkflowComponentExecutionResult GetStatus()
        {
            if (this._file == null)
                throw new InvalidOperationException();

            _file.Position = 0;

            using (var reader = new SerializablePositionalCollectionReader<WorkflowComponentExecutionResult>(this._file, new XmlObjectSerializer<WorkflowComponentExecutionResult>()))
            {
                // An empty file is read as Completed with no description.
                return reader.EndOfStorage ? new WorkflowComponentExecutionResult
                {
                    Status = WorkflowComponentStatus.Completed
                }
                : reader.ReadItem();
            }
        }

        public void Dispose()
        {
            if (this._file != null)
            {
                this._file.Dispose();
            }

            // ReleaseMutex needs the calling thread to own the mutex, so Dispose has to run on the
            // thread that called OpenConnection.
            if (this.factUniqueMutex != null)
                factUniqueMutex.ReleaseMutex();
        }
    }
}
