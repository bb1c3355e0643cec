// Part of SCMLib as the Windows Server change-reporter provider (139) knows it, missing from the tree and
// written from 139's calls: the provider's collection runs (sessions). A session is an XML file
// <store>\<managed object>\EllaVanAuditor\Sessions\*.xml (the change reporters' layout, ADCRLib coll_sess)
// and holds the servers of the run with their states (an IComputerList, what 139's session page reads).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using sessioninterfaces;

namespace SCMLib.Sessions
{
    /// <summary>How the run went on one server.</summary>
    public enum ServerScanStatus
    {
        ssSuccess,
        ssWarning,
        ssError
    }

    /// <summary>A server of a run: its state, its error text and the file of its collected data (PathDump).</summary>
    public class ServerComputer : IComputer
    {
        public string Name { get; set; }
        public ServerScanStatus ScanStatus { get; set; }
        public string PathDump { get; set; }
        public string ErrorText { get; set; }

        [XmlIgnore]
        public object Status
        {
            get { return ScanStatus; }
        }
    }

    public class ServerComputerList : IComputerList
    {
        public List<ServerComputer> Computers { get; set; } = new List<ServerComputer>();

        [XmlIgnore]
        public List<IComputer> ComputerList
        {
            get { return Computers.ConvertAll<IComputer>(c => c); }
        }

        [XmlIgnore]
        public string SelectServer { get; set; }

        [XmlIgnore]
        public string SelectDump { get; set; }
    }

    [XmlRoot("Session")]
    public class ServerSessionInfo : IChangeReporterSession
    {
        public string Name { get; set; }
        public DateTime DateTimeGenerated { get; set; }
        public SessionStatus Status { get; set; }
        public string ErrorText { get; set; }
        public string ManagedObjectType { get; set; }
        public eSessionProvider Provider { get; set; } = eSessionProvider.EllaVanAuditor;
        public string Description { get; set; }
        public ServerComputerList Servers { get; set; } = new ServerComputerList();

        [XmlIgnore]
        public string FilePath { get; set; }

        [XmlIgnore]
        public object ProviderInnerObject
        {
            get { return Servers; }
        }
    }

    public class SessionProvider : IChangeReporterSessionProvider
    {
        public List<IChangeReporterSession> Sessions { get; } = new List<IChangeReporterSession>();

        public static string SessionFolder(string storageDataPath, string managedObjectName)
        {
            return Path.Combine(Path.Combine(Path.Combine(storageDataPath ?? string.Empty, managedObjectName), eSessionProvider.EllaVanAuditor.ToString()), "Sessions");
        }

        /// <summary>The stored runs, oldest first; a file that holds no run is skipped.</summary>
        public static List<ServerSessionInfo> Read(string storageDataPath, string managedObjectName)
        {
            List<ServerSessionInfo> read = new List<ServerSessionInfo>();
            string folder = SessionFolder(storageDataPath, managedObjectName);
            if (!Directory.Exists(folder))
                return read;
            XmlSerializer serializer = new XmlSerializer(typeof(ServerSessionInfo));
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(file))
                    {
                        ServerSessionInfo session = (ServerSessionInfo)serializer.Deserialize(reader);
                        session.FilePath = file;
                        read.Add(session);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    Tracer.TraceFormatInfo("Cannot read the session {0}: {1}", file, ex.Message);
                }
            }
            read.Sort((x, y) => x.DateTimeGenerated.CompareTo(y.DateTimeGenerated));
            return read;
        }

        /// <summary>Writes a run of the managed object (the engine's part; tests and examples store runs with it).</summary>
        public static string Write(string storageDataPath, string managedObjectName, ServerSessionInfo session)
        {
            string folder = SessionFolder(storageDataPath, managedObjectName);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, session.DateTimeGenerated.ToUniversalTime().ToString("yyyyMMddHHmmss") + ".xml");
            using (StreamWriter writer = new StreamWriter(path))
                new XmlSerializer(typeof(ServerSessionInfo)).Serialize(writer, session);
            session.FilePath = path;
            return path;
        }

        public void Initialize(string storageDataPath, string managedObjectName, eSessionProvider provider)
        {
            Sessions.Clear();
            Sessions.AddRange(Read(storageDataPath, managedObjectName).ConvertAll<IChangeReporterSession>(s => s));
        }

        public void DeleteSession(string storageDataPath, string managedObjectName, IChangeReporterSession session)
        {
            ServerSessionInfo stored = session as ServerSessionInfo;
            if (stored != null && stored.FilePath != null && File.Exists(stored.FilePath))
                File.Delete(stored.FilePath);
            Sessions.Remove(session);
        }
    }

    public static class SessionHelper
    {
        /// <summary>
        /// Deletes the managed object's runs older than retentionDays (0: none is too old) and, where
        /// maxSessions is above 0, the oldest runs beyond that number; the two newest runs always stay.
        /// </summary>
        public static void DeleteOldSessionsExceptTwo(string storageDataPath, string managedObjectName, int maxSessions, int retentionDays)
        {
            List<ServerSessionInfo> sessions = SessionProvider.Read(storageDataPath, managedObjectName);
            DateTime oldest = DateTime.Now.AddDays(-retentionDays);
            for (int i = 0; i < sessions.Count - 2; i++)
            {
                bool tooOld = retentionDays > 0 && sessions[i].DateTimeGenerated < oldest;
                bool tooMany = maxSessions > 0 && sessions.Count - i > maxSessions;
                if (tooOld || tooMany)
                    File.Delete(sessions[i].FilePath);
            }
        }
    }
}
