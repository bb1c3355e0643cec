using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Represents a file-based binary buffer implementation with reader and writer.
    /// </summary>
    /// <typeparam name="T">The type of elements in the buffer.</typeparam>
    public class BinaryBuffer<T> : IBuffer<T>
    {
        private readonly string _fileName;
        private readonly ISerializer<T> _serializer;
        private readonly List<BufferContextFileInfo> _contexts = new List<BufferContextFileInfo>();
        private RollbackWriter<T> _writer;
        private readonly IBufferContextPathCreator _contextPathCreator;

        public BinaryBuffer(string fileName, IBufferContextPathCreator contextPathCreator, ISerializer<T> serializer)
        {
            _fileName = fileName;
            _contextPathCreator = contextPathCreator;
            _serializer = serializer;
        }

        /// <summary>
        /// Binary-serialized buffer whose reader contexts lie near the buffer file, named the way
        /// BufferContextManager finds and removes them ("data.bin" gives "data.reader1.ctx").
        /// Written from its caller (030 BinaryBufferedWorkflowBuilder).
        /// </summary>
        public BinaryBuffer(string fileName)
            : this(fileName, new NearbyContextPathCreator(fileName), new BinarySerializer<T>())
        {
        }

        private sealed class NearbyContextPathCreator : IBufferContextPathCreator
        {
            private readonly string _bufferFileName;

            public NearbyContextPathCreator(string bufferFileName)
            {
                _bufferFileName = bufferFileName;
            }

            public string CreatePath(string contextName)
            {
                return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(_bufferFileName),
                    String.Format("{0}.{1}.{2}", System.IO.Path.GetFileNameWithoutExtension(_bufferFileName), contextName, BufferContextFileInfo.Extension));
            }
        }

        /// <summary>
        /// Creates collection reader over internal buffer. 
        /// If there is an active writer, an exception will be thrown.
        /// </summary>
        public IBookmarkBasedReader<T> AcquireContextReader(string contextName)
        {
            // A reader can't be acquired while a writer is undisposed, so no reader is opened over
            // a file that is still being written.
            if (HasActiveWriter())
                throw new InvalidOperationException(String.Format(ResourceStrings.GetFirstString(), _fileName));

            // Each reader gets its own context file from the path creator. The file is opened here
            // and holds that reader's saved position.
            var ctx = new BufferContextFileInfo(_contextPathCreator.CreatePath(contextName), contextName);
            var reader = new BookmarkedReader<T>(ctx,
                                                   new SerializablePositionalCollectionReader<T>(_fileName, _serializer));
            // Contexts stay in this list after Close or Release. HasActiveReaders counts only the
            // ones still in the Open state.
            _contexts.Add(ctx);
            return reader;
        }

        /// <summary>
        /// Creates collection writer over internal buffer. 
        /// If there is an active reader or another active writer, an exception will be thrown.
        /// </summary>
        public IRollbackCollectionWriter<T> AcquireContextWriter()
        {
            // A writer needs no Open context and no undisposed writer. Closed or Released contexts
            // don't block it.
            if (HasActiveReaders() || HasActiveWriter())
                throw new InvalidOperationException(String.Format(ResourceStrings.GetSecondString(), _fileName));

            _writer = new RollbackWriter<T>(_fileName, _serializer);
            return _writer;
        }

        public bool HasActiveReaders()
        {
            return _contexts.Any(a => a.State == BufferContextState.Open);
        }

        public bool HasActiveWriter()
        {
            // This is false when no writer has been acquired yet, because null compares unequal to
            // false.
            return _writer?.IsDisposed() == false;
        }

        public IEnumerable<IBufferContextInfo> Contexts => _contexts.Cast<IBufferContextInfo>();
    }
}
