// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;

namespace Ellavan.AuditCore.ConfigServer
{
    /// <summary>
    /// The data folder that every program on the machine shares: the configuration store, its
    /// change journal, the broker's service registrations and the audit archive live in it.
    /// Named by the environment variable ELLAVAN_AUDITCORE_DATA, else by the app setting of the
    /// same name, else %LOCALAPPDATA%\Ellavan\AuditCore (on Mono ~/.local/share/Ellavan/AuditCore).
    /// </summary>
    internal static class AuditCoreData
    {
        internal const string SettingName = "ELLAVAN_AUDITCORE_DATA";

        internal static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(SettingName);
                if (string.IsNullOrEmpty(folder))
                    folder = ConfigurationManager.AppSettings[SettingName];
                if (string.IsNullOrEmpty(folder))
                    folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ellavan", "AuditCore");
                folder = System.IO.Path.GetFullPath(folder);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }

    /// <summary>
    /// Exclusive hold on a data folder, between the threads of this process (a monitor) and between
    /// processes (a byte-range lock on the folder's lock file).
    /// </summary>
    internal sealed class FolderLock : IDisposable
    {
        static readonly Dictionary<string, object> Monitors = new Dictionary<string, object>(StringComparer.Ordinal);
        readonly object monitor;
        readonly FileStream file;

        internal FolderLock(string folder)
        {
            lock (Monitors)
            {
                if (!Monitors.TryGetValue(folder, out monitor))
                    Monitors[folder] = monitor = new object();
            }
            Monitor.Enter(monitor);
            try
            {
                file = new FileStream(System.IO.Path.Combine(folder, "store.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                for (int attempt = 0; ; attempt++)
                {
                    try
                    {
                        file.Lock(0, 1);
                        break;
                    }
                    catch (IOException) when (attempt < 6000)
                    {
                        Thread.Sleep(10);
                    }
                }
            }
            catch
            {
                file?.Dispose();
                Monitor.Exit(monitor);
                throw;
            }
        }

        public void Dispose()
        {
            try { file.Unlock(0, 1); } finally { file.Dispose(); Monitor.Exit(monitor); }
        }
    }
}
