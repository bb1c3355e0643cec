/*
 * Copies snapshot files or folders into an archive store and removes them from it. Both operations
 * run through Access, which impersonates the archive's configured account when UseCustomAccount is
 * set and otherwise runs under the current identity.
 */
using System;
using System.IO;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Impersonation;
using Ellavan.Common.SitLib.Management.Common.IO;

namespace Ellavan.Common.SitLib.Sync.Utils
{
    public class LtaHelper
    {
        public static void Access(AuditArchiveSettings configuration, Action action)
        {
            if (configuration.UseCustomAccount)
            {
                // Impersonation lasts only for the action, because the impersonator is disposed
                // once the action returns or throws.
                using (var impersonator = ImpersonationFactory.CreateImpersonator(configuration.Account, configuration.Password, true))
                {
                    ImpersonatorInvoker.Impersonate(action, impersonator);
                }
            }
            else
            {
                action();
            }
        }

        public static void StoreSnapshot(AuditArchiveSettings configuration, string storePath, string snapshoPathName)
        {
            Access(configuration, () =>
            {
                // Trailing separators are trimmed because GetFileName returns an empty string for
                // a path ending in one; for example, "D:\snaps\s1\" becomes "s1" and is stored as
                // storePath\s1.
                var targetPath = Path.Combine(storePath, Path.GetFileName(snapshoPathName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)));

                // A source that is neither an existing file nor an existing folder is skipped
                // without error.
                if (File.Exists(snapshoPathName))
                {
                    RetryFileHelper.CopyFileWithRetry(snapshoPathName, targetPath);
                }
                else if (Directory.Exists(snapshoPathName))
                {
                    RetryFileHelper.CopyDirectoryWithRetry(snapshoPathName, targetPath, true);
                }
            });
        }

        public static void DeleteSnapshot( AuditArchiveSettings configuration, string storePath, string snapshoPathName)
        {
            Access(configuration, () =>
            {
                // The target path is built from the last part of the source path, as in StoreSnapshot,
                // so that a stored snapshot can be found again.
                var targetPath = Path.Combine(storePath, Path.GetFileName(snapshoPathName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)));
                // Deletion acts on the stored copy, not the source; a missing target is ignored,
                // and folders are removed with all their contents.
                if (File.Exists(targetPath))
                {
                    File.Delete(targetPath);
                }
                else if (Directory.Exists(targetPath))
                {
                    Directory.Delete(targetPath, true);
                }
            });
        }
    }
}
