/*
 * Replays a set of buffer files through a shared AuditCoreChangesUploader, one file at a time in
 * dictionary enumeration order, all under the same session.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.Workflow.Common
{
    public class AuditCoreBackupChangesUploader<T> where T : IChange
    {
        private readonly IDictionary<string, string> _fileContextDictionary;
        private readonly AuditCoreChangesUploader<T> _uploader;
        private readonly Session _session;

        public AuditCoreBackupChangesUploader(AuditCoreChangesUploader<T> uploader, IDictionary<string, string> fileContextDictionary, Session session)
        {
            _uploader = uploader;
            _fileContextDictionary = fileContextDictionary;
            _session = session;
        }

        public void Upload()
        {
            // Each key is passed as the buffer file name and each value as the context name to
            // read from it; an exception from one file stops the remaining ones.
            foreach (var file in _fileContextDictionary)
            {
                Trace.TraceInformation(@"Uploading {0}...", file.Key);
                _uploader.Upload(file.Key, file.Value, _session);
                Trace.TraceInformation(@"Finished processing file {0}.");
            }
        }
    }
}
