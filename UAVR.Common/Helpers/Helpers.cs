// Part of UAVR.Common, missing from the tree and written from its callers (174).
using System;
using System.IO;
using System.Xml.Serialization;

namespace UAVR.Common.Helpers
{
    /// <summary>Only its name is used (it names the agent's trace logger); its members are not in the tree.</summary>
    public static class CertificateHelper
    {
    }

    public static class SerializationHelper
    {
        public static T XmlFile2Obj<T>(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }

    /// <summary>One file of a recorded session, read while the recorder may still hold it open.</summary>
    public class AgentFileHelper
    {
        readonly string fileName;

        public AgentFileHelper(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>The path within the session folder, i.e. the file name.</summary>
        public string GetRelativePath() => Path.GetFileName(fileName);

        public long GetFileSize() => new FileInfo(fileName).Length;

        /// <summary>Reads up to count bytes from offset; the buffer holds exactly the bytes read (none past the end).</summary>
        public int ReadFile(long offset, int count, out byte[] buffer)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                var length = (int)Math.Max(0, Math.Min(count, stream.Length - offset));
                buffer = new byte[length];
                stream.Seek(offset, SeekOrigin.Begin);
                int read = 0, n;
                while (read < length && (n = stream.Read(buffer, read, length - read)) > 0)
                    read += n;
                return read;
            }
        }
    }
}
