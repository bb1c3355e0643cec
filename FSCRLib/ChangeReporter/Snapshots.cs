// Part of FSCRLib, missing from the tree and written from its callers (092 QuickReportUserControl,
// SessionUserControl): where the file-server change reporter keeps its snapshots (dumps) of each
// audited server, and the report file paths. A managed object's changes are kept in
// <store>\<managed object>\FS; each server's snapshots in its Snapshots\<server> folder, one file a
// snapshot, named after its time (UTC).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using sessioninterfaces;

namespace FSCRLib
{
    public static class Funcs
    {
        public static string Combine(string path1, string path2)
        {
            return Path.Combine(path1 ?? string.Empty, path2 ?? string.Empty);
        }

        /// <summary>The managed object's changes folder below the store folder.</summary>
        public static string GetChangesMOPath(string storeDataPath, string managedObjectName)
        {
            return Combine(Combine(storeDataPath, managedObjectName), eSessionProvider.FS.ToString());
        }

        /// <summary>The same, relative to the store folder.</summary>
        public static string GetChangesMOPath(string managedObjectName)
        {
            return GetChangesMOPath(string.Empty, managedObjectName);
        }
    }

    public static class FSSnapFunctions
    {
        private const string SnapshotsFolder = "Snapshots";
        private const string TimeFormat = "yyyyMMddHHmmss";
        private const string Extension = ".xml";

        public static string GetDumpDir(string storeDataPath, string managedObjectName, string server)
        {
            return Funcs.Combine(Funcs.Combine(Funcs.GetChangesMOPath(storeDataPath, managedObjectName), SnapshotsFolder), server);
        }

        /// <summary>The servers that have snapshots of the managed object, in name order.</summary>
        public static string[] GetAvailableSnapshotServer(string storeDataPath, string managedObjectName)
        {
            string folder = Funcs.Combine(Funcs.GetChangesMOPath(storeDataPath, managedObjectName), SnapshotsFolder);
            if (!Directory.Exists(folder))
                return new string[0];
            List<string> servers = new List<string>();
            foreach (string dir in Directory.GetDirectories(folder))
                servers.Add(Path.GetFileName(dir));
            servers.Sort(StringComparer.OrdinalIgnoreCase);
            return servers.ToArray();
        }

        /// <summary>The times (UTC) of the server's snapshots, oldest first; other files are skipped.</summary>
        public static List<DateTime> GetAvailableSnapshotsByMO(string storeDataPath, string managedObjectName, string server)
        {
            List<DateTime> dates = new List<DateTime>();
            string folder = GetDumpDir(storeDataPath, managedObjectName, server);
            if (!Directory.Exists(folder))
                return dates;
            foreach (string file in Directory.GetFiles(folder, "*" + Extension))
            {
                DateTime time;
                if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(file), TimeFormat, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time))
                    dates.Add(time);
            }
            dates.Sort();
            return dates;
        }

        /// <summary>The file name of the snapshot taken at the time (UTC).</summary>
        public static string ConstructFileName(DateTime time)
        {
            return time.ToString(TimeFormat, CultureInfo.InvariantCulture) + Extension;
        }
    }

    /// <summary>A run as the quick report builds it from two snapshots.</summary>
    public class OneSession : ADCRLib.one_session
    {
        public OneSession()
        {
            Provider = eSessionProvider.FS;
        }
    }

    /// <summary>The audited servers of a run, the one picked for a report and its snapshot.</summary>
    public class CompList : IComputerList
    {
        public class Computer : IComputer
        {
            public string Name { get; set; }
            public object Status { get; set; }
            public string PathDump { get; set; }
            public string ErrorText { get; set; } = string.Empty;
        }

        public List<IComputer> ComputerList { get; } = new List<IComputer>();
        public string SelectServer { get; set; }
        public string SelectDump { get; set; }
        public string PathManagedObject { get; set; }
    }
}
