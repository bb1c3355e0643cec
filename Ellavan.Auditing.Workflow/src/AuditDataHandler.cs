/*
 * Base for the stages that consume a bookmark-based batch; EraseBatchOnError is false unless a
 * subclass overrides it.
 */
using System;

namespace Ellavan.Auditing.Workflow
{
    using Common.Services;
    using Common.Services.IO;

    public abstract class AuditDataHandler<T>
    {
        public abstract void Process(IBookmarkBasedBatch<T> data);

        public String Name { get; set; }

        public virtual Boolean EraseBatchOnError { get { return false; } }
    }
}
