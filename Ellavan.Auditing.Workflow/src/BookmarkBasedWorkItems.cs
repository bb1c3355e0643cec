/*
 * Wraps buffer readers into batches, attaches an extra typed value to position-reader info, builds
 * audit upload handlers, and cleans up buffer files. A batch provider asks its buffer for a reader
 * tied to the caller's context id and returns it inside a batch. The cleanup work item deletes the
 * buffer file and its contexts only when nothing is reading or writing it.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCore;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

#region IBookmarkBasedBatch

internal sealed class
    BookmarkBatch<T> : IBookmarkBasedBatch<T>
{
    public BookmarkBatch(IBookmarkBasedReader<T> batchReader)
    {
        this.BatchReader = batchReader;
    }


    public IBookmarkBasedReader<T> BatchReader { get; private set; }
}


internal sealed class
    BookmarkBatchProvider<T> : IBookmarkBasedBatchProvider<T>
{
    public BookmarkBatchProvider(
        IBuffer<T> buffer)
    {
        this.Buffer = buffer;
    }


    private IBuffer<T> Buffer { get; set; }


    /// <summary>
    /// Each call asks the buffer for a reader for contextId and wraps it in a new batch.
    /// </summary>
    public IBookmarkBasedBatch<T> CreateBatch(
        string contextId)
    {
        Trace.TraceInformation(
            "Begin a batch read of the buffer, reader is {0}",
            contextId);
        return new BookmarkBatch<T>(
            this.Buffer.AcquireContextReader(contextId));
    }
}

#endregion

#region continous bookmark based buffer

internal sealed class PositionReaderState<T, I> : PositionReaderInfo<T>
{
    private I info;


    public I GetValue()
    {
        return this.info;
    }


    public void SetValue(I info)
    {
        this.info = info;
    }
}


internal static class AuditUploadFactory
{
    public static AuditCoreAuditDataHandler<T>
        CreateDataHandler<T>(
        string name,
        IAuditDataToNodeConverter<T> converter,
        Session session,
        AuditArchiveUploadSettings uploadSettings)
    {
        var attemptTimeoutService =
            new AttemptTimeoutService(uploadSettings.TimeoutSettings);
        // The executor gets the GetAttemptTimeout method as a delegate rather than a fixed timeout
        // value.
        var uploader =
            new AuditCoreChangesUploader<T>(converter,
                uploadSettings.BatchSize, null, new TimeoutExecutor(attemptTimeoutService.GetAttemptTimeout));
        return new AuditCoreAuditDataHandler<T>(session, uploader)
        {
            Name = name
        };
    }


    /// <summary>
    /// Same wiring as the generic overload, but the node type is fixed to IACNode and no converter
    /// is supplied.
    /// </summary>
    public static AuditCoreAuditDataHandler<IACNode>
        CreateDataHandler(
        string name,
        Session session,
        AuditArchiveUploadSettings uploadSettings)
    {
        var attemptTimeoutService =
            new AttemptTimeoutService(uploadSettings.TimeoutSettings);
        var uploader =
            new AuditCoreChangesUploader<IACNode>(null,
                uploadSettings.BatchSize, null, new TimeoutExecutor(attemptTimeoutService.GetAttemptTimeout));
        return new AuditCoreAuditDataHandler<IACNode>(session, uploader)
        {
            Name = name
        };
    }

}


internal sealed class BufferCleanupWorkItem<T> : IWorkItem
{
    private readonly BinaryBuffer<T> _buffer;
    private readonly string bufferPath;


    public BufferCleanupWorkItem(
        BinaryBuffer<T> buffer,
        string bufferPath)
    {
        this._buffer = buffer;
        this.bufferPath = bufferPath;
    }


    public string Name => GetType().Name;


    public void Process()
    {
        Trace.TraceInformation("Preparing to delete the buffer file '{0}'",
            bufferPath);
        // If a reader or writer is active, deletion is skipped with a warning and left for a later
        // run.
        if (!_buffer.HasActiveReaders() && !_buffer.HasActiveWriter())
        {
            System.IO.File.Delete(bufferPath);
            // Contexts are released only after the file has been deleted.
            foreach (var context in _buffer.Contexts)
            {
                Trace.TraceInformation("Releasing the context '{0}'",
                    context.Name);
                context.Release();
            }

            Trace.TraceInformation(
                "Remove all nearby contexts regardless of whether they are registered with the buffer");
            // Also removes contexts next to the buffer file that the buffer does not list.
            var manager = new BufferContextManager(bufferPath);
            manager.RemoveNearbyContexts();
        }
        else
        {
            Trace.TraceWarning(
                "The buffer file \"{0}\" is being accessed as we are trying to delete it. " +
                "Postpone this housekeeping procedure until next time.",
                bufferPath);
        }

        // This runs whether or not the buffer was deleted, so *.ms files in the buffer's folder
        // are removed on every Process call.
        var folder = System.IO.Path.GetDirectoryName(bufferPath);
        Trace.TraceInformation(
            "Cleaning up the the temp files from the folder '{0}'", folder);
        FileHelper.DeleteFilesSafe(folder, "*.ms");
    }
}
#endregion
