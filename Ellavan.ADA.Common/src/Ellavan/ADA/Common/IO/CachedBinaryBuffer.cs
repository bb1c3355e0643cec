// Missing from the tree; written from its callers (026's ConveyorFactoryHelper and
// AuditCoreChangesUploader, TransactionHandler through IBuffer): a file of binary-serialized changes
// that TransactionHandler appends to and the uploader reads by named contexts, each context keeping
// the bookmark it last committed in a file beside the buffer. Built on Ellavan.Common.Services.IO's
// BinaryBuffer, with the caller's binder for reading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.IO
{
    public class CachedBinaryBuffer<T> : IBuffer<T>
    {
        private readonly string fileName;
        private readonly ISerializer<T> serializer;
        private readonly BinaryBuffer<T> buffer;

        public CachedBinaryBuffer(string fileName, SerializationBinder binder)
        {
            this.fileName = fileName;
            serializer = new BinarySerializer<T>(binder);
            buffer = new BinaryBuffer<T>(fileName, new ContextPathCreator(fileName), serializer);
        }

        public IBufferContext<T> CreateBufferContext(string contextName)
        {
            return new Context(buffer, contextName);
        }

        /// <summary>Appends the items; they are on disk when the call returns.</summary>
        public void Write(IEnumerable<T> items)
        {
            using (var writer = buffer.AcquireContextWriter())
            {
                foreach (T item in items)
                    writer.WriteItem(item);
            }
        }

        /// <summary>Deletes the buffer file and the bookmark files of its contexts.</summary>
        public void Clear()
        {
            if (File.Exists(fileName))
                File.Delete(fileName);
            string directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            string pattern = string.Format("{0}.*.{1}", Path.GetFileNameWithoutExtension(fileName), BufferContextFileInfo.Extension);
            foreach (string contextFile in Directory.GetFiles(directory, pattern))
                File.Delete(contextFile);
        }

        /// <summary>Number of items in the buffer file (none when it does not exist).</summary>
        public long Count()
        {
            if (!File.Exists(fileName))
                return 0;
            long count = 0;
            using (var reader = new SerializablePositionalCollectionReader<T>(fileName, serializer))
            {
                while (!reader.EndOfStorage)
                {
                    reader.ReadItem();
                    count++;
                }
            }
            return count;
        }

        /// <summary>Bookmark files lie beside the buffer: "data.bin" and "reader1" give "data.reader1.ctx".</summary>
        private sealed class ContextPathCreator : IBufferContextPathCreator
        {
            private readonly string bufferFileName;

            public ContextPathCreator(string bufferFileName)
            {
                this.bufferFileName = bufferFileName;
            }

            public string CreatePath(string contextName)
            {
                return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(bufferFileName)),
                    string.Format("{0}.{1}.{2}", Path.GetFileNameWithoutExtension(bufferFileName), contextName, BufferContextFileInfo.Extension));
            }
        }

        /// <summary>A reader from the context's committed bookmark on.</summary>
        private sealed class Context : IBufferContext<T>
        {
            private readonly BinaryBuffer<T> buffer;
            private readonly string name;
            private IBookmarkBasedReader<T> reader;

            public Context(BinaryBuffer<T> buffer, string name)
            {
                this.buffer = buffer;
                this.name = name;
                reader = buffer.AcquireContextReader(name);
            }

            public BookmarkedItem<T> Read()
            {
                return reader.Read();
            }

            public bool EndOfContext
            {
                get { return reader.EndOfContext; }
            }

            /// <summary>Goes back to the last committed bookmark.</summary>
            public void Reset()
            {
                reader.Close();
                reader = buffer.AcquireContextReader(name);
            }

            public void Commit(Bookmark bookmark)
            {
                reader.Commit(bookmark);
            }

            public void Dispose()
            {
                reader.Close();
            }
        }
    }
}
