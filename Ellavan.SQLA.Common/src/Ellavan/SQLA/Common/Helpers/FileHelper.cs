// Written from its callers (CollectorStateStorage; 152 TraceInfoRw); the original helper was lost.
namespace Ellavan.SQLA.Common.Helpers
{
    using System;
    using System.IO;
    using System.Xml.Serialization;

    public static class FileHelper
    {
        /// <summary>
        /// Reads the file with the serializer; a missing or empty file gives the default object
        /// (152 TraceInfoRw's session file before its first save).
        /// </summary>
        public static T Load<T>(string path, XmlSerializer serializer, Func<T> createDefault)
        {
            if (!File.Exists(path))
                return createDefault();

            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                if (stream.Length == 0)
                    return createDefault();

                return (T)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Writes to a temporary file beside the target first and then replaces the target, so a
        /// failed write leaves the old file whole.
        /// </summary>
        public static void Save<T>(string path, XmlSerializer serializer, T value)
        {
            var tempPath = path + ".tmp";
            using (var stream = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                serializer.Serialize(stream, value);
            }

            if (File.Exists(path))
                File.Delete(path);
            File.Move(tempPath, path);
        }
    }
}
