using System;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.IO.Decorators
{
    // Lost from the decompiled tree; written from its callers (060 BaseSitManagerServiceFactory,
    // FileOperatorsLoggingDecorator).
    /// <summary>
    /// Traces each directory operation of the target at debug level.
    /// </summary>
    public class DirectoryLoggingDecorator : IDirectory
    {
        private readonly IDirectory target;
        private readonly ITracer tracer;

        public DirectoryLoggingDecorator(IDirectory target, ITracer tracer)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.tracer = tracer ?? throw new ArgumentNullException(nameof(tracer));
        }

        public bool Exists(string path)
        {
            bool exists = target.Exists(path);
            tracer.Debug(string.Format("Directory.Exists({0}) = {1}", path, exists));
            return exists;
        }

        public void Delete(string path, bool recursive)
        {
            tracer.Debug(string.Format("Directory.Delete({0}, {1})", path, recursive));
            target.Delete(path, recursive);
        }

        public void CreateDirectory(string path)
        {
            tracer.Debug(string.Format("Directory.CreateDirectory({0})", path));
            target.CreateDirectory(path);
        }

        public void Move(string sourcePath, string targetPath)
        {
            tracer.Debug(string.Format("Directory.Move({0}, {1})", sourcePath, targetPath));
            target.Move(sourcePath, targetPath);
        }

        public string[] GetFiles(string path)
        {
            string[] files = target.GetFiles(path);
            tracer.Debug(string.Format("Directory.GetFiles({0}): {1}", path, files.Length));
            return files;
        }

        public string[] GetDirectories(string path)
        {
            string[] directories = target.GetDirectories(path);
            tracer.Debug(string.Format("Directory.GetDirectories({0}): {1}", path, directories.Length));
            return directories;
        }
    }
}
