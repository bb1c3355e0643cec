/*
 * Adapts the audit workflow's change-handler interface to the AuditCore upload path: on each
 * Process call it drains the injected buffer through the uploader and then, if one was given, runs
 * the backup uploader over its files.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.IO;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.Workflow.Common
{
    public sealed class AuditCoreChangesHandler<T> : IChangeHandler where T : IChange
    {
        private readonly AuditCoreChangesUploader<T> _uploader;
        private readonly AuditCoreBackupChangesUploader<T> _backupUploader;
        private readonly IBuffer<T> _buffer;
        private readonly String _contextName;
        private readonly Session _session;

        public AuditCoreChangesHandler(IBuffer<T> buffer, string contextName, Session session, AuditCoreChangesUploader<T> uploader, AuditCoreBackupChangesUploader<T> backupUploader = null)
        {
            _contextName = contextName;
            _uploader = uploader;
            _backupUploader = backupUploader;
            _session = session;
            _buffer = buffer;
        }

        private void FlushBufferToAuditCore()
        {
            if (_uploader != null)
            {
                _uploader.Upload(_buffer, _contextName, _session);
                // The buffer is cleared only after the upload returns, so if the upload throws,
                // the buffered changes stay for the next flush.
                _buffer.Clear();
            }
           
            if (_backupUploader != null)
            {
                _backupUploader.Upload();
            }
        }
        void IChangeHandler.Process(IEnumerable<IChange> changes)
        {
            // The changes argument is not read; what gets uploaded is whatever has been written
            // into the shared buffer.
            FlushBufferToAuditCore();
        }
    }
}
