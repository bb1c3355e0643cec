// Part of Ellavan.UAVR.ServerLib, missing from the tree and written from its callers (175
// ManagedObject, DownloadManager, tasks): the sessions a managed object has received, kept as a
// list in sessions.xml in the object's storage folder; each session's files lie in
// <storage>\<server>\<session id><extension>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using Ellavan.UAVR.Common.EventLog;
using UAVR.Common;

namespace Ellavan.UAVR.ServerLib
{
    /// <summary>Which sessions to read: those started before To (UTC).</summary>
    public class SessionQuery
    {
        public DateTime to;
    }

    public interface ISessionDatabase
    {
        string StoragePath { get; }

        /// <summary>The path the session files are published under (links in reports).</summary>
        string PublicPath { get; }

        /// <summary>The sessions received after the time (all when null), oldest first.</summary>
        List<SessionInfo> GetLastRecievedSessions(DateTime? since);

        /// <summary>The sessions the query selects; with onlyWithVideo, those recorded with video.</summary>
        IEnumerable<SessionInfo> GetSessions(SessionQuery query, bool onlyWithVideo);

        /// <summary>For each server, the users whose recordings (folders under storage\server\user) started before the date.</summary>
        Dictionary<string, List<string>> GetRetentionInfo(DateTime before);

        /// <summary>Removes the sessions started before the date, with their files.</summary>
        void DeleteSessions(DateTime before);
    }

    public class SessionDatabase : ISessionDatabase
    {
        public const string FileName = "sessions.xml";

        readonly ILogger logger;
        readonly ILogWriter logWriter;
        readonly object syncRoot = new object();

        public SessionDatabase(ILogger logger, ILogWriter logWriter)
        {
            this.logger = logger;
            this.logWriter = logWriter;
        }

        public string StoragePath { get; set; }

        public NetworkCredential StorageAccount { get; set; }

        public string ShortTermStoragePath { get; set; }

        public string PublicPath => StoragePath;

        string DatabaseFile => Path.Combine(StoragePath, FileName);

        List<SessionInfo> Load()
        {
            if (!File.Exists(DatabaseFile))
                return new List<SessionInfo>();
            using (var stream = File.OpenRead(DatabaseFile))
                return (List<SessionInfo>)new XmlSerializer(typeof(List<SessionInfo>)).Deserialize(stream);
        }

        void Save(List<SessionInfo> sessions)
        {
            Directory.CreateDirectory(StoragePath);
            var temporary = DatabaseFile + ".tmp";
            using (var stream = File.Create(temporary))
                new XmlSerializer(typeof(List<SessionInfo>)).Serialize(stream, sessions);
            if (File.Exists(DatabaseFile))
                File.Delete(DatabaseFile);
            File.Move(temporary, DatabaseFile);
        }

        /// <summary>Adds (or replaces, by id) a received session.</summary>
        public void AddSession(SessionInfo session)
        {
            lock (syncRoot)
            {
                var sessions = Load();
                sessions.RemoveAll(x => x.id == session.id);
                sessions.Add(session);
                Save(sessions);
            }
            logger.Debug("Session {0} of {1} ({2}) added to {3}", session.id, session.server, session.FullUserName, DatabaseFile);
        }

        public List<SessionInfo> GetLastSessionsSinceRecieveTime(DateTime since) => GetLastRecievedSessions(since);

        public List<SessionInfo> GetLastRecievedSessions(DateTime? since)
        {
            lock (syncRoot)
                return Load().Where(x => since == null || x.recievedTime > since.Value).OrderBy(x => x.recievedTime).ToList();
        }

        public IEnumerable<SessionInfo> GetSessions(SessionQuery query, bool onlyWithVideo)
        {
            lock (syncRoot)
                return Load().Where(x => x.startTime < query.to && (!onlyWithVideo || x.isVideoRecordingEnabled)).ToList();
        }

        public Dictionary<string, List<string>> GetRetentionInfo(DateTime before)
        {
            lock (syncRoot)
                return Load().Where(x => x.startTime < before)
                    .GroupBy(x => x.server ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(x => x.Key, x => x.Select(s => s.FullUserName ?? string.Empty).Distinct(StringComparer.OrdinalIgnoreCase).ToList());
        }

        public void DeleteSessions(DateTime before)
        {
            lock (syncRoot)
            {
                var sessions = Load();
                foreach (var session in sessions.Where(x => x.startTime < before))
                {
                    var folder = Path.Combine(StoragePath, session.GetServerFolder() ?? string.Empty);
                    if (Directory.Exists(folder))
                        foreach (var file in Directory.GetFiles(folder, session.id + ".*"))
                            File.Delete(file);
                }
                var removed = sessions.RemoveAll(x => x.startTime < before);
                if (removed > 0)
                    Save(sessions);
                logger.Info("{0} session(s) started before {1} removed from {2}", removed, before, DatabaseFile);
            }
        }
    }
}
