using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Services
{
    /// <summary>
    /// Reads items serialized to single dump file.
    /// </summary>
    public class DumpFileReader<T>
    {
        private readonly ISerializer<T> _serializer;

        /// <summary>
        /// Inizializes a new instance of the <see cref="DumpFileReader{T}"/> class using the provided <see cref="ISerializer{T}"/>.
        /// </summary>
        /// <param name="serializer"></param>
        public DumpFileReader(ISerializer<T> serializer)
        {
            this._serializer = serializer;
        }

        /// <summary>
        /// Reads items from a specified file.
        /// </summary>
        public IEnumerable<T> ReadItems(string filePath)
        {
            Trace.TraceInformation($"Reading dump file '{filePath}'...");
            // The file stays open until enumeration finishes or is disposed; other readers are
            // allowed, writers are not.
            using (var stream = CreateRedingFileStream(filePath))
            {
                // Items are read back to back until the end of the stream, so the file must hold
                // nothing but serialized items.
                while (stream.Position < stream.Length)
                {
                    yield return _serializer.Deserialize(stream);
                }
            }
        }

        public static FileStream CreateRedingFileStream(string filePath)
        {
            return new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }
}
