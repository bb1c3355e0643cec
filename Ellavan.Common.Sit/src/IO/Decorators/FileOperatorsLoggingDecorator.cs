using System;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.IO.Decorators
{
    // Lost from the decompiled tree; written from its caller (060 BaseSitManagerServiceFactory,
    // raw data files with debug logging on).
    /// <summary>
    /// Traces every file, directory and stream operation of the target at debug level; the content
    /// of raw data files is not traced. Path only works on strings and stays undecorated.
    /// </summary>
    public class FileOperatorsLoggingDecorator : IFileOperators
    {
        public FileOperatorsLoggingDecorator(IFileOperators target, ITracer tracer)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (tracer == null) throw new ArgumentNullException(nameof(tracer));

            File = new FileLoggingContentDecorator(target.File, tracer, logContent: false);
            Directory = new DirectoryLoggingDecorator(target.Directory, tracer);
            FileStreamCreator = new FileStreamCreatorLoggingContentDecorator(target.FileStreamCreator, tracer, logContent: false);
            Path = target.Path;
        }

        public IFile File { get; }

        public IPath Path { get; }

        public IDirectory Directory { get; }

        public IFileStreamCreator FileStreamCreator { get; }
    }
}
