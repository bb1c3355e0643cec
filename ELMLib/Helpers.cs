// Part of ELMLib, missing from the tree and written from its callers (004 EventManager): the
// product's registry settings (HKLM\SOFTWARE\Ellavan\ELM, under Mono the registry of the user's
// Mono folder) and the trace set-up.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace ELMLib.Helpers
{
    public static class RegistryHelper
    {
        public const string ProviderKeyPath = @"SOFTWARE\Ellavan\ELM";
        public const string Collector_BlockSize = "CollectorBlockSize";
        public const string Collector_BulkInsertBatchSize = "BulkInsertBatchSize";
        public const string Collector_BulkInsertTimeout = "BulkInsertTimeout";
        public const string Collector_DeadLockErrors = "DeadLockErrors";
        public const string DataBase_DeleteAfterStore = "DeleteAfterStore";
        public const string DataBase_DaysAfterStore = "DaysAfterStore";

        static RegistryKey Base(bool is64) => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, is64 ? RegistryView.Registry64 : RegistryView.Registry32);

        /// <summary>Null when the product key does not exist.</summary>
        public static RegistryKey GetProviderRegistryKey(bool is64)
        {
            using (var hklm = Base(is64)) return hklm.OpenSubKey(ProviderKeyPath);
        }

        /// <summary>Null when the task has no database settings.</summary>
        public static RegistryKey GetDatabaseSettingsRegistryKey(bool is64, string profile)
        {
            using (var hklm = Base(is64)) return hklm.OpenSubKey(ProviderKeyPath + @"\Database\" + profile);
        }

        public static RegistryKey GetOrCreateImporterSettingsRegistryKey(bool is64, string profile)
        {
            using (var hklm = Base(is64)) return hklm.CreateSubKey(ProviderKeyPath + @"\Importer\" + profile);
        }

        /// <summary>Whether the task imports its events to SQL Server (its database key's "Enabled").</summary>
        public static bool DatabaseImportingEnabled(bool is64, string profile)
        {
            using (var key = GetDatabaseSettingsRegistryKey(is64, profile))
                return key != null && Convert.ToInt32(key.GetValue("Enabled", 0)) != 0;
        }

        /// <summary>Whether event descriptions are written with the events (the task's database key's "WriteDescriptions").</summary>
        public static bool GetWriteDescriptionsState(bool is64, string profile)
        {
            using (var key = GetDatabaseSettingsRegistryKey(is64, profile))
                return key != null && Convert.ToInt32(key.GetValue("WriteDescriptions", 0)) != 0;
        }

        /// <summary>The folder where ElmImportTo.exe picks up the files to import.</summary>
        public static string GetImportToDbPath(bool is64) => Path.Combine(ProductInfo.GetProductInfo().Root, "ImportToDb");

        public static string GetELMWorkingDir()
        {
            var dir = Path.Combine(ProductInfo.GetProductInfo().Root, "Working");
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static Mutex CreateMutex(bool initiallyOwned, string name, out bool createdNew) => new Mutex(initiallyOwned, name, out createdNew);
    }

    public static class TraceHelper
    {
        public static void InitTracing(string folder) => InitTracing(folder, "EventManager");

        /// <summary>Adds a trace file "&lt;name&gt;.log" (name as given when it already ends in .log) in the folder.</summary>
        public static void InitTracing(string folder, string name)
        {
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, name.EndsWith(".log", StringComparison.OrdinalIgnoreCase) ? name : name + ".log");
            Trace.Listeners.Add(new TextWriterTraceListener(file));
            Trace.AutoFlush = true;
        }
    }
}
