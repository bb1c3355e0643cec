using System.IO;

using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Security;
using Ellavan.Common.Services.Threading;

namespace Ellavan.Common.ComponentStatus
{
    /// <summary>
    /// Handles reading and writing <see cref="ComponentStatus"/> to/from file stream
    /// </summary>
    public static class StreamComponentStatusHelper
    {
        /// <summary>
        /// ID of the instance for accessing a single component status file
        /// </summary>
        public const string InstanceId = "{D96A8C84-2A9A-48BC-BC89-48F6446FABA3}";

        /// <summary>
        /// Writes a component status file under a cross-process lock
        /// </summary>
        /// <param name="path">The component status file path to write</param>
        /// <param name="status">The status to write</param>
        public static void SetStatus(string path, ComponentStatus status)
        {
            // The lock name is derived from the path, so writers and readers of the same file
            // share one lock while different files do not block each other.
            using (var instance = getSingleInstance(path))
            {
                // Waits with no timeout; a process that holds the lock and never releases it
                // blocks every other reader and writer of this file.
                instance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);

                doSetStatus(path, status);
            }
        }

        /// <summary>
        /// Called only while the per-path lock is held.
        /// </summary>
        private static void doSetStatus(string path, ComponentStatus status)
        {
            FileHelper.CreateDirectoryIfNotExists(Path.GetDirectoryName(path));
            using (var stream = File.OpenWrite(path))
            {
                doSetStatus(stream, status);
            }
        }

        private static void doSetStatus(FileStream stream, ComponentStatus status)
        {
            // The stream from OpenWrite keeps old content, so it is truncated before the new
            // status is written.
            stream.SetLength(0);

            using (var writer = new SerializablePositionalCollectionWriter<ComponentStatus>(
                        stream,
                        new XmlObjectSerializer<ComponentStatus>()))
            {
                writer.WriteItem(status);
            }
        }

        private static SingleInstance getSingleInstance(string path)
        {
            // The path is hashed so that any path, whatever its length or characters, gives a
            // fixed-form lock name; differently written paths to the same file give different
            // names.
            string pathHash = Hash.CreateSHA1Hash(path);

            return new SingleInstance(InstanceId + pathHash);
        }
        
        /// <summary>
        /// Reads a component status file under a cross-process lock
        /// </summary>
        /// <param name="path">The component status file path to read</param>
        public static ComponentStatus GetStatus(string path)
        {
            ComponentStatus status;
            using (var instance = getSingleInstance(path))
            {
                // Reads take the same lock as writes, so a reader never sees a half-written file.
                instance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);

                status = doGetStatus(path);
            }

            return status;
        }
        
        private static ComponentStatus doGetStatus(string path)
        {
            ComponentStatus status;
            // Throws if the status file does not exist; nothing here creates it on read.
            using (var stream = File.OpenRead(path))
            {
                status = doGetStatus(stream);
            }
            return status;
        }
        
        private static ComponentStatus doGetStatus(FileStream stream)
        {
            ComponentStatus status;
            
            // Rewinds to the start so the first stored item is read.
            stream.Position = 0;
            using (var reader =
                new SerializablePositionalCollectionReader<ComponentStatus>(stream,
                    new XmlObjectSerializer<ComponentStatus>()))
            {
                status = reader.ReadItem();
            }
            
            return status;
        }
    }
}
