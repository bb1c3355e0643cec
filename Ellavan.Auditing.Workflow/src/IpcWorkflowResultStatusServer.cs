/*
 * Reads the result that the status client writes to the same path, using the same binary
 * serializer. OpenConnection opens the file read-only with DeleteOnClose, so Dispose also deletes
 * the file. Both readers rewind to the start on every call, so repeated polls see whatever the
 * writer last put there after truncating. GetStatus turns an empty file into a Failed result that
 * names the scope. TryGetStatus instead reports false with a null result. Both throw
 * InvalidOperationException before OpenConnection.
 */
using Ellavan.Common.Services.IO;
using System;
using System.IO;

namespace Ellavan.Auditing.Workflow
{
    public class IpcWorkflowResultStatusServer : IDisposable
    {
        private string _path, _scopeName;
        private FileStream _storageStream;

        public IpcWorkflowResultStatusServer(string path, string scopeName)
        {
            this._path = path;
            this._scopeName = scopeName;
        }

        public void OpenConnection()
        {
            const int bufferSize = 4096;

            // Opening happens only once, and later calls keep the existing handle. Write and
            // Delete sharing let the writer open and truncate the file while this handle stays
            // open.
            if (this._storageStream == null)
                this._storageStream = new FileStream(this._path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, bufferSize, FileOptions.DeleteOnClose);
        }

        public WorkflowComponentExecutionResult GetStatus()
        {
            if (this._storageStream == null)
                throw new InvalidOperationException();

            // Rewinding is needed because the previous read left the position past the item.
            _storageStream.Position = 0;

            using (var reader = new SerializablePositionalCollectionReader<WorkflowComponentExecutionResult>(this._storageStream, new BinarySerializer<WorkflowComponentExecutionResult>()))
            {
                // For scope name "Daily" the description ends in "result of Daily scope".
                return reader.EndOfStorage ? new WorkflowComponentExecutionResult
                {
                    Status = WorkflowComponentStatus.Failed,
                    Description = "There are no diagnostics about execution result of " + _scopeName + " scope"
                }
                : reader.ReadItem();
            }
        }

        public bool TryGetStatus(out WorkflowComponentExecutionResult executionResult)
        {
            if (this._storageStream == null)
                throw new InvalidOperationException();

            _storageStream.Position = 0;

            using (var reader = new SerializablePositionalCollectionReader<WorkflowComponentExecutionResult>(this._storageStream, new BinarySerializer<WorkflowComponentExecutionResult>()))
            {
                if(reader.EndOfStorage)
                {
                    executionResult = null;
                    return false;
                }
                else
                {
                    executionResult = reader.ReadItem();
                    return true;
                }
            }
        }

        public void Dispose()
        {
            if (this._storageStream != null)
                this._storageStream.Dispose();
        }
    }
}
