/*
 * Resolves a readable path for a long-term archive file or directory. When the archive settings
 * ask for a custom account, it impersonates that account and copies the file or directory into the
 * temp folder. The path of that copy is returned and remembered so Dispose can delete it. Without
 * a custom account, the original path is returned unchanged.
 */
using System;
using System.IO;
using Ellavan.ADA.Common.IO;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Impersonation;
using Ellavan.Common.SitLib.Management.Common.IO;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Common.Snapshot
{
    public class LtaFileReader : IDisposable
    {
        private readonly AuditArchiveSettings _configuration;
        private readonly string _filePath;
        /// <summary>
        /// Set only on the impersonation branch. It stays null when the original path is used
        /// directly.
        /// </summary>
        private string _snapshotFilePath;
        public LtaFileReader(AuditArchiveSettings configuration, string filePath)
        {
            _configuration = configuration;
            _filePath = filePath;
        }

        public string GetSnapshotFilePath()
        {
            IImpersonator impersonator = null;
            if (_configuration.UseCustomAccount)
            {
                // The account and password come straight from the archive settings.
                impersonator = ImpersonationFactory.CreateImpersonator(_configuration.Account, _configuration.Password, true);
            }

            string snapshotFilePath = string.Empty;
            if(impersonator != null)
            {
                ImpersonatorInvoker.Impersonate(() =>
                                                    {
                                                        // The copy keeps the source's file name under the
                                                        // temp folder. For example, an archive path ending
                                                        // in data.bin becomes the temp folder combined with
                                                        // data.bin.
                                                        snapshotFilePath =
                                                            Path.Combine(Path.GetTempPath(),
                                                                         Path.GetFileName(_filePath));
                                                        // If the path is neither an existing file nor an
                                                        // existing directory, nothing is copied. The temp
                                                        // path is still returned and recorded.
                                                        if (File.Exists(_filePath))
                                                        {
                                                            RetryFileHelper.CopyFileWithRetry(_filePath,
                                                                                              snapshotFilePath);
                                                        }
                                                        else if (Directory.Exists(_filePath))
                                                        {
                                                            RetryFileHelper.CopyDirectoryWithRetry(_filePath,
                                                                                                   snapshotFilePath,
                                                                                                   true);
                                                        }
                                                        _snapshotFilePath = snapshotFilePath;
                                                    },
                                                impersonator);
            }
            else
            {
                // Callers read the archive in place here, and Dispose has no recorded copy to
                // remove.
                snapshotFilePath = _filePath;
            }
            return snapshotFilePath;
        }

        public void Dispose()
        {
            // This removes only the path recorded by GetSnapshotFilePath.
            FileHelper.DeleteFileSafe(_snapshotFilePath);
        }
    }
}
