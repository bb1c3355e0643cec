// Part of SQLCRLib, missing from the tree and written from its caller (155 QuickReportUserControl):
// where the SQL Server change reporter keeps its snapshots (dumps) of each audited SQL Server. A managed
// object's changes are kept in <store>\<managed object>\SQL; each server's snapshots in its
// <edition>\<server> folder there, one XML file a snapshot (SqlSnapshot), named after its time (UTC).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using sessioninterfaces;

namespace SQLCRLib
{
    /// <summary>The SQL Server editions whose snapshots are kept apart.</summary>
    public enum EditionType
    {
        Standard
    }

    public static class Funcs
    {
        public static string Combine(string path1, string path2)
        {
            return Path.Combine(path1 ?? string.Empty, path2 ?? string.Empty);
        }

        /// <summary>The managed object's changes folder below the store folder.</summary>
        public static string GetChangesMOPath(string storeDataPath, string managedObjectName)
        {
            return Combine(Combine(storeDataPath, managedObjectName), eSessionProvider.SQL.ToString());
        }

        /// <summary>The small down-pointing triangle of a button that opens a menu.</summary>
        public static Bitmap GetTriangleBitmap()
        {
            Bitmap bitmap = new Bitmap(7, 4);
            using (Graphics graphics = Graphics.FromImage(bitmap))
                graphics.FillPolygon(Brushes.Black, new[] { new Point(0, 0), new Point(7, 0), new Point(3, 4) });
            return bitmap;
        }
    }

    /// <summary>One object of a SQL Server as a snapshot recorded it (a login, database, job ...), with its definition.</summary>
    public class SqlObject
    {
        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlText]
        public string Definition { get; set; }
    }

    /// <summary>What one run recorded of one SQL Server.</summary>
    public class SqlSnapshot
    {
        public string ServerName { get; set; }
        public DateTime DateTimeGenerated { get; set; }
        public List<SqlObject> Objects { get; set; } = new List<SqlObject>();

        public static SqlSnapshot Load(string path)
        {
            using (StreamReader reader = new StreamReader(path))
                return (SqlSnapshot)new XmlSerializer(typeof(SqlSnapshot)).Deserialize(reader);
        }

        public void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (StreamWriter writer = new StreamWriter(path))
                new XmlSerializer(typeof(SqlSnapshot)).Serialize(writer, this);
        }
    }

    public static class SqlSnapshotFunction
    {
        private const string TimeFormat = "yyyyMMddHHmmss";
        private const string Extension = ".xml";

        private static string GetEditionDir(string storeDataPath, string managedObjectName, EditionType edition)
        {
            return Funcs.Combine(Funcs.GetChangesMOPath(storeDataPath, managedObjectName), edition.ToString());
        }

        /// <summary>The folder of the server's snapshots (Standard edition).</summary>
        public static string GetDumpDir(string storeDataPath, string managedObjectName, string server)
        {
            return Funcs.Combine(GetEditionDir(storeDataPath, managedObjectName, EditionType.Standard), server);
        }

        /// <summary>The servers that have a snapshot folder for the managed object, in name order.</summary>
        public static List<string> GetExistingServers(string storeDataPath, string managedObjectName, EditionType edition)
        {
            List<string> servers = new List<string>();
            string folder = GetEditionDir(storeDataPath, managedObjectName, edition);
            if (Directory.Exists(folder))
                foreach (string dir in Directory.GetDirectories(folder))
                    servers.Add(Path.GetFileName(dir));
            servers.Sort(StringComparer.OrdinalIgnoreCase);
            return servers;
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
