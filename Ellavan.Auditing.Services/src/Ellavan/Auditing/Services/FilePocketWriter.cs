/*
 * Appends serialized items to a pocket file through a temporary file stream that is opened lazily
 * by the first Append. Commit disposes the stream, while Rollback undoes it and drops it. After
 * disposal, Append, Commit and Rollback go through ThrowIfDisposed first.
 */
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using System;
using System.IO;

namespace Ellavan.Auditing.Services
{
    public class FilePocketWriter<T> : IPocketWriter<T>, IDisposable
    {
        private readonly string filePath;
        private TemporaryFileStream fileStream;
        private bool disposed;
        private readonly BinarySerializer<T> serializer = new BinarySerializer<T>();

        public FilePocketWriter(string filePath)
        {
            this.filePath = filePath;
        }

        public void Append(T item)
        {
            ThrowHelper.ThrowIfDisposed(disposed, this);
            // The target directory is ensured on every append, before the stream is first opened.
            FileHelper.CreateDirectoryIfNotExists(Path.GetDirectoryName(filePath));
            if (fileStream == null)
                fileStream = new TemporaryFileStream(filePath);
            serializer.Serialize(fileStream, item);
        }

        public void Commit()
        {
            ThrowHelper.ThrowIfDisposed(disposed, this);
            Dispose();
        }

        public void Rollback()
        {
            ThrowHelper.ThrowIfDisposed(disposed, this);
            if (fileStream != null)
                fileStream.Undo();
            // Clearing the field lets a later Append start a fresh temporary stream.
            fileStream = null;
        }

        public void Dispose()
        {
            disposed = true;
            fileStream?.Dispose();
        }
    }
}
