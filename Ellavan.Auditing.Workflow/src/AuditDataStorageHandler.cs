using System;
using System.Diagnostics;

namespace Ellavan.Auditing.Workflow
{
    using Common.Services;
    using Common.Services.IO;

    /// <summary>
    /// Saves records to the storage file in the common way
    /// </summary>
    public class AuditDataStorageHandler<T> : AuditDataHandler<T>
    {
        readonly string storageFileName;
        readonly ISerializer<T> serializer;
        public AuditDataStorageHandler(String storageFileName, ISerializer<T> serializer)
        {
            this.storageFileName = storageFileName;
            this.serializer = serializer;
        }

        /// <summary>
        /// saves the batch of records to the file
        /// </summary>
        /// <param name="batch">the bunch of records to store.</param>
        public override void Process(IBookmarkBasedBatch<T> batch)
        {
            var reader = batch.BatchReader;
            // An empty batch creates no file and commits nothing.
            if(reader.EndOfContext)
                return;

            Trace.TraceInformation("Entered AuditDataStorageHandler:  path = {0}", storageFileName);

            var temporaryStream = new TemporaryFileStream(storageFileName);
            try
            {
                Bookmark bookmark = null;
                using (var writer = new SerializablePositionalCollectionWriter<T>(temporaryStream, serializer))
                {
                    // Every remaining item is written out, and the batch is committed once, only
                    // after the writer has flushed the last write.
                    while (!reader.EndOfContext)
                    {
                        var item = reader.Read();
                        bookmark = item.Bookmark;
                        //Copies an object to a stream file.
                        writer.WriteItem(item.Item);
                    }
                }
                if (bookmark != null)
                {
                    reader.Commit(bookmark);
                }
            }
            catch (Exception err)
            {
                Trace.TraceInformation("ExceptionOccuredInAuditDataStorageHandler Trying to store data to the storage {0}: exception occurred {1}", storageFileName, err);

                // Undo discards the partial file, and the rethrow keeps the batch uncommitted.
                temporaryStream.Undo();

                throw new AuditDataStorageException(String.Format(ResourceStrings.ErrorMessageThree(), storageFileName, err.Message), err);
            }
            finally
            {
                // The stream is disposed after Undo on the failure path; on success it is disposed
                // without Undo.
                temporaryStream.Dispose();
            }
        }
    }
}
