/*
 * Copies a file or a directory tree with the copy wrapped first by TimeoutExecutionPolicy and then
 * by RetryExecutionPolicy. The caller sets the retry count and timeout, or the short overloads use
 * defaults of 3 attempts and one hour.
 */
using System;
using System.IO;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.Common.SitLib.Management.Common.IO
{
    public static class RetryFileHelper
    {
        public static void CopyFileWithRetry(string source, string destination)
        {
            CopyFileWithRetry(source, destination, 3, TimeSpan.FromHours(1));
        }

        public static void CopyFileWithRetry(string source, string destination, int retryCount, TimeSpan operationTimeout)
        {
            // The destination's folder, including any missing parent folders, is created before
            // the copy so that File.Copy has somewhere to write; the directory overloads have no
            // such step here.
            var dirPath = Path.GetDirectoryName(destination);
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            // Overwrite is true, so an existing destination file is replaced instead of making the
            // copy throw, including a file left by an earlier attempt.
            Action copyAction = () => { File.Copy(source, destination, true); };
            var action = TimeoutExecutionPolicy.Execute(() => { return copyAction; }, operationTimeout);
            RetryExecutionPolicy.Execute(action, retryCount);
        }

        public static void CopyDirectoryWithRetry(string source, string destination, bool copySubdirectories = true)
        {
            CopyDirectoryWithRetry(source, destination, copySubdirectories, 3, TimeSpan.FromHours(1));
        }

        public static void CopyDirectoryWithRetry(string source, string destination, bool copySubdirectories, int retryCount, TimeSpan operationTimeout)
        {
            Action action = () => { FileHelper.CopyDirectory(source, destination, copySubdirectories); };
            action = TimeoutExecutionPolicy.Execute(() => { return action; }, operationTimeout);
            RetryExecutionPolicy.Execute(action, retryCount);
        }
    }
}
