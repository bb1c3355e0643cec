// Part of UAVR.Common, missing from the tree and written from its callers (157, 174, 175): the
// description of a recorded session and of its files, as the agent hands them to the server.
using System;
using System.Runtime.Serialization;

namespace UAVR.Common
{
    public static class Constants
    {
        /// <summary>The extension of the session description file (a SessionInfo in XML) in a session folder.</summary>
        public const string SessionInfoFileExtension = ".sessioninfo";

        // Used by 175: the files of a session as the server keeps them (one name, these extensions).
        /// <summary>The session's action log (ActionLogReader).</summary>
        public const string UaaBaseFileExtension = ".uaa";
        /// <summary>How far the session's action log has been uploaded (SessionPosition).</summary>
        public const string UaaSessionFileExtension = ".uaas";
        /// <summary>The session's video.</summary>
        public const string WmvFile = ".wmv";
        /// <summary>The named pipe of the server's IManagedAgents service.</summary>
        public const string AgentStatusHost = "net.pipe://localhost/UAVR/AgentStatus";
    }

    [DataContract]
    public class SessionInfo
    {
        /// <summary>The session's name (its folder on the agent); the server's files of the session are named after it.</summary>
        [DataMember] public Guid id;
        /// <summary>When the server received the session from its agent.</summary>
        [DataMember] public DateTime recievedTime;
        [DataMember] public string server;
        [DataMember] public string FullUserName;
        [DataMember] public DateTime startTime;
        [DataMember] public DateTime EndTime;
        [DataMember] public bool isVideoRecordingEnabled;

        /// <summary>The folder of the session's server (its name) under a managed object's folder.</summary>
        public string GetServerFolder() => server;

        /// <summary>The server-side file of the session: root\server\id plus the extension.</summary>
        public string GetServerFilePath(string rootPath, string extension) =>
            System.IO.Path.Combine(rootPath, GetServerFolder(), id + extension);
    }

    [DataContract]
    public class SessionFileInfo
    {
        /// <summary>The file's path within its session folder.</summary>
        [DataMember] public string fileName;
        [DataMember] public long fileSize;
    }
}
