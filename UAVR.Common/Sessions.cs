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
    }

    [DataContract]
    public class SessionInfo
    {
        [DataMember] public string server;
        [DataMember] public string FullUserName;
        [DataMember] public DateTime startTime;
        [DataMember] public DateTime EndTime;
        [DataMember] public bool isVideoRecordingEnabled;
    }

    [DataContract]
    public class SessionFileInfo
    {
        /// <summary>The file's path within its session folder.</summary>
        [DataMember] public string fileName;
        [DataMember] public long fileSize;
    }
}
