// Part of Ellavan.SQLA.Library, missing from the tree and written from its caller (152 TraceSessionRw): the
// folder a monitoring plan keeps one audited instance's session files in.
using System;
using System.IO;
using Ellavan.SQLA.Common.ScopeProvider;

namespace Ellavan.SQLA.Library.ServerSessions
{
    public static class ServerSessionFunctions
    {
        /// <summary>
        /// localSavePath\{plan guid}\{server id}, created when missing; characters a file name can't hold
        /// (the '\' of a named instance) become '_'.
        /// </summary>
        public static string GetAndCreateServerSessionDir(string localSavePath, Guid managedObjectGuid, IServer server)
        {
            string serverDir = server.Id;
            foreach (char c in Path.GetInvalidFileNameChars())
                serverDir = serverDir.Replace(c, '_');
            serverDir = serverDir.Replace('\\', '_');
            string dir = Path.Combine(localSavePath, managedObjectGuid.ToString(), serverDir);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
