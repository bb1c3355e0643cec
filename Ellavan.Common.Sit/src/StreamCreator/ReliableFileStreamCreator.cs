/*
 * Opens read and write streams for one target file, writing through a side file. A write goes to
 * name.new when the target exists and to name.old when it does not, and the stream is wrapped in a
 * decorator given the side-file and target names. Before reading, a leftover .new is moved to the
 * target if the target is missing, and any .old is deleted.
 */
using System;
using System.IO;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.IO.StreamDecorators;

namespace Ellavan.Common.Sit.StreamCreator
{
    public class ReliableFileStreamCreator : IStreamCreator
    {
        private readonly string filename;
        private readonly string directory;
        private readonly IFileOperators fileOperators;

        public ReliableFileStreamCreator(
            string targetFile,
            IFileOperators fileOperators)
        {
            this.filename = Throw.IfNullOrEmptyElseReturn(targetFile, nameof(targetFile));
            this.fileOperators = fileOperators ?? throw new ArgumentNullException(nameof(fileOperators));
            // Empty for a bare file name, in which case OpenWrite skips creating a directory.
            this.directory = fileOperators.Path.GetDirectoryName(targetFile);
        }

        public Stream OpenRead()
        {
            string filenameNew = filename + ".new";
            if (fileOperators.File.Exists(filenameNew))
            {
                if (!fileOperators.File.Exists(filename))
                    fileOperators.File.Move(filenameNew, filename);
            }
            string filenameOld = filename + ".old";
            if (fileOperators.File.Exists(filenameOld))
                fileOperators.File.Delete(filenameOld);

            if (!fileOperators.File.Exists(filename))
                return null;
            return fileOperators.File.OpenRead(filename);
        }

        public Stream OpenWrite()
        {
            if (!string.IsNullOrEmpty(directory) && !fileOperators.Directory.Exists(directory))
                fileOperators.Directory.CreateDirectory(directory);

            var tempFilename = filename + (fileOperators.File.Exists(filename) ? ".new" : ".old");
            // FileMode.Create truncates a leftover side file, FileShare.None keeps others from
            // opening it during the write, and WriteThrough sends writes past the OS cache.
            var tempStream = fileOperators.FileStreamCreator.Create(tempFilename, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough);
            var newTempStream = new StreamMovingFileAfterCloseDecorator(tempStream, fileOperators.File, tempFilename, filename);
            return newTempStream;
        }
    }
}
