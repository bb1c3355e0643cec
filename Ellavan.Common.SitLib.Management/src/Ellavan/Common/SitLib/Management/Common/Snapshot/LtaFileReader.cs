/*
 * Gives callers a readable path to an archive. When the settings ask for a custom account, the
 * file or directory is copied into the temp folder while impersonating that account, and the
 * copy's path is returned. Otherwise the original path is returned unchanged. The copy's path is
 * kept so that Dispose can delete it, so a reader should be disposed once the snapshot has been
 * used.
 */
using System;
using System.IO;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.SitLib.Management.Common.IO;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Impersonation;

namespace Ellavan.Common.SitLib.Management.Common.Snapshot
{
    public class LtaFileReader : IDisposable
    {
        private readonly AuditArchiveSettings _configuration;
        private readonly string _filePath;
        private string _tempArchiveFile;

        public LtaFileReader(AuditArchiveSettings configuration, string filePath)
        {
            _configuration = configuration;
            _filePath = filePath;
        }
        
        public string GetSnapshotFile()
        {
            string snapshotFile = string.Empty;
            if (_configuration.UseCustomAccount)
            {
                using (var impersonator = ImpersonationFactory.CreateImpersonator(_configuration.Account, _configuration.Password, true))
                {
                    ImpersonatorInvoker.Impersonate(() =>
                    {
                        // The temp path is built from the source's last name segment before either
                        // existence check. When the source is neither a file nor a directory,
                        // nothing is copied, but this path is still returned and recorded.
                        snapshotFile = Path.Combine(Path.GetTempPath(), Path.GetFileName(_filePath));
                        if (File.Exists(_filePath))
                        {
                            RetryFileHelper.CopyFileWithRetry(_filePath, snapshotFile);
                        }
                        else if (Directory.Exists(_filePath))
                        {
                            RetryFileHelper.CopyDirectoryWithRetry(_filePath, snapshotFile);
                        }
                        _tempArchiveFile = snapshotFile;
                    },
                    impersonator);
                }
            }
            else
            {
                snapshotFile = _filePath;
            }
            return snapshotFile;
        }

        public void Dispose()
        {
            FileHelper.DeleteFileSafe(_tempArchiveFile);
        }
    }
}
