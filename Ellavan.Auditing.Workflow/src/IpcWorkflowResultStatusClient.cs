/*
 * Writes one workflow component execution result into a file at a fixed path, so that another
 * process can read it. Each SetStatus overload reduces its input and passes it on: record lists
 * become a status and a joined description, which become a result stamped with the current UTC
 * time, and that result is serialized in binary into the file. Every write replaces the file's
 * whole previous content, so a reader only ever sees the latest status.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ellavan.Auditing.Workflow
{
    public class IpcWorkflowResultStatusClient : WorkflowResultStatusManager
    {
        private readonly string _storagePath;

        public IpcWorkflowResultStatusClient(string path)
        {
            this._storagePath = path;            
        }

        public void SetStatus(IEnumerable<ServiceRecord> records)
        {
            // Each message is prefixed with a newline, so the text starts with one: messages "a"
            // and "b" give newline, "a", newline, "b". An empty sequence gives an empty string.
            var description = records.Aggregate(string.Empty, (e, x) => e + Environment.NewLine + x.Message);
            // The result is Failed if any record is Error or CriticalError, otherwise Completed,
            // including when there are no records.
            var status = records.FirstOrDefault(e => e.Status == Status.Error || e.Status == Status.CriticalError) != null
                ? WorkflowComponentStatus.Failed
                : WorkflowComponentStatus.Completed;
            this.SetStatus(status, description);
        }

        public void SetStatus(WorkflowComponentStatus status, IEnumerable<string> records)
        {
            var description = records.Aggregate(string.Empty, (e, x) => e + Environment.NewLine + x);
            this.SetStatus(status, description);
        }

        public override void SetStatus(WorkflowComponentStatus status, string description)
        {
            var result = new WorkflowComponentExecutionResult
            {
                Status = status,
                Description = description,
                Time = DateTime.UtcNow
            };
            this.SetStatus(result);
        }

        public override void SetStatus(WorkflowComponentExecutionResult result)
        {
            // The wide sharing flags let a reader keep its own read handle open on the file while
            // this write happens.
            using (var storageStream = new FileStream(this._storagePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete))
            {
                // OpenOrCreate keeps existing bytes, so truncating first stops a shorter result
                // from leaving bytes of the previous one behind.
                storageStream.SetLength(0);
                using (var writer = new SerializablePositionalCollectionWriter<WorkflowComponentExecutionResult>(storageStream, new BinarySerializer<WorkflowComponentExecutionResult>()))
                {
                    writer.WriteItem(result);
                }

            }
        }
    }
}
