using System;
using System.IO;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.IO.Decorators
{
    // Lost from the decompiled tree; written from its caller (060 BaseSitManagerServiceFactory,
    // readable data files with debug logging on).
    /// <summary>
    /// Traces each file operation at debug level and, for streams opened for reading or writing,
    /// the text that passed through them when they are closed.
    /// </summary>
    public class FileLoggingContentDecorator : IFile
    {
        private readonly IFile target;
        private readonly ITracer tracer;
        private readonly bool logContent;

        public FileLoggingContentDecorator(IFile target, ITracer tracer, bool logContent = true)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.tracer = tracer ?? throw new ArgumentNullException(nameof(tracer));
            this.logContent = logContent;
        }

        public bool Exists(string path)
        {
            bool exists = target.Exists(path);
            tracer.Debug(string.Format("File.Exists({0}) = {1}", path, exists));
            return exists;
        }

        public void Delete(string path)
        {
            tracer.Debug(string.Format("File.Delete({0})", path));
            target.Delete(path);
        }

        public Stream OpenRead(string path)
        {
            tracer.Debug(string.Format("File.OpenRead({0})", path));
            return Wrap(target.OpenRead(path), path);
        }

        public Stream OpenWrite(string path)
        {
            tracer.Debug(string.Format("File.OpenWrite({0})", path));
            return Wrap(target.OpenWrite(path), path);
        }

        public StreamReader OpenText(string path)
        {
            tracer.Debug(string.Format("File.OpenText({0})", path));
            return target.OpenText(path);
        }

        public void Move(string sourcePath, string targetPath)
        {
            tracer.Debug(string.Format("File.Move({0}, {1})", sourcePath, targetPath));
            target.Move(sourcePath, targetPath);
        }

        private Stream Wrap(Stream stream, string path)
        {
            return logContent && stream != null ? new ContentLoggingStream(stream, path, tracer) : stream;
        }
    }
}
