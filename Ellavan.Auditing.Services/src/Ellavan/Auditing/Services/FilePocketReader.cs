/*
 * Reads back every item stored in one pocket file and can delete that file afterwards. Load
 * streams items lazily through a positional collection reader, which is disposed when enumeration
 * ends. When no serializer is passed, a binary serializer is used.
 */
using System.Collections.Generic;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Services
{
    public class FilePocketReader<T> : IPocketReader<T>
    {
        private readonly string filePath;
        private readonly ISerializer<T> serializer;

        public FilePocketReader(string filePath, ISerializer<T> serializer = null)
        {
            this.filePath = filePath;
            this.serializer = serializer ?? new BinarySerializer<T>();
        }

        public IEnumerable<T> Load()
        {
            using (ICollectionReader<T> itemReader =
                new SerializablePositionalCollectionReader<T>(filePath, serializer))
            {
                foreach (T item in itemReader.ReadToEnd())
                    yield return item;
            }
        }

        public void Release()
        {
            // A null path means there is no file to delete, so release does nothing.
            if (filePath == null)
                return;
            System.Diagnostics.Trace.TraceInformation("Releasing pocket file: " + filePath);
            FileHelper.DeleteFileSafe(this.filePath);
        }
    }
}
