using System;
using System.IO;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.IO.Decorators
{
    // Lost from the decompiled tree; written from its callers (060 BaseSitManagerServiceFactory,
    // FileOperatorsLoggingDecorator).
    /// <summary>
    /// Traces each stream creation at debug level and, when content logging is on, the text that
    /// passed through the stream when it is closed.
    /// </summary>
    public class FileStreamCreatorLoggingContentDecorator : IFileStreamCreator
    {
        private readonly IFileStreamCreator target;
        private readonly ITracer tracer;
        private readonly bool logContent;

        public FileStreamCreatorLoggingContentDecorator(IFileStreamCreator target, ITracer tracer, bool logContent = true)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.tracer = tracer ?? throw new ArgumentNullException(nameof(tracer));
            this.logContent = logContent;
        }

        public Stream Create(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options)
        {
            tracer.Debug(string.Format("FileStream({0}, {1}, {2}, {3})", path, mode, access, share));
            Stream stream = target.Create(path, mode, access, share, bufferSize, options);
            return logContent && stream != null ? new ContentLoggingStream(stream, path, tracer) : stream;
        }
    }
}
