// Lost from the tree; written from its caller (MailboxPermissionsWorkflowManager, whose folder
// batches may append from several threads): serialises every call to the wrapped writer behind
// one lock, as 054's DataMapLockWrapper does for maps.
using System.Collections.Generic;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.MailboxAudit
{
    internal class TransactionalWriterLockWrapper<T> : ITransactionalWriter<T>
    {
        private readonly ITransactionalWriter<T> writer;
        private readonly bool ownsWriter;
        private readonly object syncLock = new object();

        /// <param name="ownsWriter">Whether disposing this wrapper disposes the wrapped writer.</param>
        public TransactionalWriterLockWrapper(ITransactionalWriter<T> writer, bool ownsWriter)
        {
            this.writer = writer;
            this.ownsWriter = ownsWriter;
        }

        public void Append(T item)
        {
            lock (syncLock)
                writer.Append(item);
        }

        public void Append(IEnumerable<T> items)
        {
            lock (syncLock)
                writer.Append(items);
        }

        public void Commit()
        {
            lock (syncLock)
                writer.Commit();
        }

        public void Dispose()
        {
            if (ownsWriter)
                lock (syncLock)
                    writer.Dispose();
        }
    }
}
