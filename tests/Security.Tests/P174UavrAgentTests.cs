using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Security.Tests
{
    /// <summary>174: the agent's SessionManager serves a session's files in chunks and keeps the description file apart.</summary>
    public class P174UavrAgentTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "uavr-session-" + Guid.NewGuid().ToString("N"));
        readonly object manager = Activator.CreateInstance(Type.GetType("SessionManager, Ellavan.UAVR.Agent"), true);

        public P174UavrAgentTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        object Call(string method, params object[] args) =>
            manager.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance).Invoke(manager, args);

        int ReadChunk(string file, long offset, int count, out byte[] buffer)
        {
            var args = new object[] { file, offset, count, null };
            var read = (int)Call("ReadFileChunk", args);
            buffer = (byte[])args[3];
            return read;
        }

        [Fact]
        public void SessionFileIsReadInChunksUpToItsEnd()
        {
            var video = Path.Combine(folder, "0001.avi");
            File.WriteAllBytes(video, Enumerable.Range(0, 10).Select(i => (byte)i).ToArray());
            var info = Path.Combine(folder, "session.sessioninfo");
            File.WriteAllText(info, "<SessionInfo><server>SRV1</server><FullUserName>DOM\\u</FullUserName></SessionInfo>");
            Call("LoadFile", video);
            Call("LoadFile", info);

            Assert.Equal(new[] { video }, ((System.Collections.Generic.IEnumerable<string>)Call("GetTempFiles")).ToArray());
            Assert.True((bool)Call("HasSession"));
            Assert.Equal(4, ReadChunk(video, 0, 4, out var first));
            Assert.Equal(new byte[] { 0, 1, 2, 3 }, first);
            Assert.Equal(2, ReadChunk(video, 8, 4, out var last));
            Assert.Equal(new byte[] { 8, 9 }, last);
            Assert.Equal(0, ReadChunk(info, 0, 4, out var none));
            Assert.Null(none);
        }
    }
}
