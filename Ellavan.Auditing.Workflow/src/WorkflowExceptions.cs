// Missing from the tree; written from their callers: the failures a workflow raises when audit data
// cannot be collected (AuditDataBatchProvider), stored (AuditDataStorageHandler) or uploaded to the
// archive (AuditCoreAuditDataHandler), and a report handler's failure, which WorkflowExceptionHandler
// and the O365 exception handlers (102, 113) log as a warning only.
using System;

namespace Ellavan.Auditing.Workflow
{
    public class AuditDataCollectionException : Exception
    {
        public AuditDataCollectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class AuditDataStorageException : Exception
    {
        public AuditDataStorageException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class AuditArchiveUploadException : Exception
    {
        public AuditArchiveUploadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class ReportingHandlerException : Exception
    {
        public ReportingHandlerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
