using System.IO;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Missing from the tree; written from its callers (settings and status storages): one object
    /// kept in a file through a serializer. Read opens the file with the given sharing (Read by
    /// default); Write replaces the file's content.
    /// </summary>
    public class SerializableObjectStorage<T> : IObjectStorage<T>
    {
        private readonly string _filePath;
        private readonly ISerializer<T> _serializer;
        private readonly FileShare _fileShareOnRead;

        public SerializableObjectStorage(string filePath, ISerializer<T> serializer)
            : this(filePath, serializer, FileShare.Read)
        {
        }

        public SerializableObjectStorage(string filePath, ISerializer<T> serializer, FileShare fileShareOnRead)
        {
            _filePath = filePath;
            _serializer = serializer;
            _fileShareOnRead = fileShareOnRead;
        }

        public T Read()
        {
            using (var stream = new FileStream(_filePath, FileMode.Open, FileAccess.Read, _fileShareOnRead))
            {
                return _serializer.Deserialize(stream);
            }
        }

        public void Write(T item)
        {
            FileHelper.CreateDirectoryIfNotExists(Path.GetDirectoryName(Path.GetFullPath(_filePath)));
            using (var stream = new FileStream(_filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                _serializer.Serialize(stream, item);
            }
        }

        public void Dispose()
        {
        }
    }
}
