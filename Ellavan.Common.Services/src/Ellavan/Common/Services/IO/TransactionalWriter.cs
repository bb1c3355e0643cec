using System;
using System.Collections.Generic;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Missing from the tree; written from its callers (102's and 101's Teams file storages).
    /// Items are appended with the serializer to a temporary file beside the target (whose folder is
    /// created if missing); Commit moves it to the target path, so readers see the file only once it
    /// is complete. Disposing without Commit deletes the temporary file.
    /// </summary>
    public class TransactionalWriter<T> : ITransactionalWriter<T>
    {
        private readonly string _filePath;
        private readonly string _tempPath;
        private SerializablePositionalCollectionWriter<T> _writer;

        public TransactionalWriter(string filePath, ISerializer<T> serializer)
        {
            _filePath = filePath;
            _tempPath = filePath + ".tmp";
            FileHelper.CreateDirectoryIfNotExists(System.IO.Path.GetDirectoryName(filePath));
            FileHelper.DeleteFileSafe(_tempPath);
            _writer = new SerializablePositionalCollectionWriter<T>(_tempPath, serializer);
        }

        public void Append(T item)
        {
            if (_writer == null)
                throw new ObjectDisposedException(GetType().Name);
            _writer.WriteItem(item);
        }

        public void Append(IEnumerable<T> items)
        {
            foreach (T item in items)
                Append(item);
        }

        public void Commit()
        {
            if (_writer == null)
                throw new ObjectDisposedException(GetType().Name);
            _writer.Dispose();
            _writer = null;
            FileHelper.MoveFileSafe(_tempPath, _filePath);
        }

        public void Dispose()
        {
            if (_writer == null)
                return;
            _writer.Dispose();
            _writer = null;
            FileHelper.DeleteFileSafe(_tempPath);
        }
    }
}
