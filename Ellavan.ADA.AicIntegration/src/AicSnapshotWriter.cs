/*
 * Writes text lines through a gzip stream into a temporary file placed beside the target snapshot
 * path, and Commit moves that file onto the target. The file, gzip and text streams are created
 * lazily, so nothing appears on disk until the first Write. Undo closes the streams and deletes
 * the temporary file instead. The Lazy values are never recreated, so one instance serves one
 * snapshot and Write is not expected after Commit or Undo.
 */
using System;
using System.IO;
using System.IO.Compression;

using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.AicIntegration
{
    class AicSnapshotWriter : IAicSnapshotWriter
    {
        private readonly string snapshotPath;
        /// <summary>
        /// Each Lazy builds on the one before it: writer wraps zipStream, which wraps stream.
        /// </summary>
        private Lazy<FileStream> stream;
        private Lazy<GZipStream> zipStream;
        private Lazy<StreamWriter> writer;

        public AicSnapshotWriter(string path)
        {
            snapshotPath = path;
            stream = new Lazy<FileStream>(CreateStream);
            zipStream = new Lazy<GZipStream>(CreateZipStream);
            writer = new Lazy<StreamWriter>(() => new StreamWriter(zipStream.Value));
        }

        private string SnapshotPath => snapshotPath;

        public bool SnapshotExists => File.Exists(SnapshotPath);

        public string SnapshotName => Path.GetFileName(SnapshotPath);

        public void Write(string data)
        {
            writer.Value.WriteLine(data);
        }

        public void Commit()
        {
            // No temp file means nothing was ever written, so there is nothing to move.
            if (!File.Exists(GetTempSnapshotPath()))
            {
                return;
            }

            // The streams are closed before the move so the gzip data is flushed and the file
            // handle is released.
            CleanUpStream();
            MoveToSnapshot();
            DeleteTempSnapshot(GetTempSnapshotPath());
        }

        public void Undo()
        {
            CleanUpStream();
            DeleteTempSnapshot(GetTempSnapshotPath());
        }

        public void Dispose()
        {
            CleanUpStream();
        }

        private void DeleteTempSnapshot(string tempFilePath)
        {
            if (File.Exists(tempFilePath))
            {
                FileHelper.DeleteFileSafe(tempFilePath);
            }
        }

        /// <summary>
        /// For a snapshot path dir\snap.gz this returns dir\tempsnap.gzip.
        /// </summary>
        private string GetTempSnapshotPath()
        {
            string tempDir = Path.GetDirectoryName(SnapshotPath);
            string tempFileName = Path.GetFileNameWithoutExtension(SnapshotPath);
            return tempDir + "\\temp" + tempFileName + ".gzip";
        }

        private void MoveToSnapshot()
        {
            File.Move(GetTempSnapshotPath(), SnapshotPath);
        }

        /// <summary>
        /// Disposes from the outer text writer inward, so buffered text reaches the gzip stream and
        /// its trailer reaches the file before the file closes; values never created are left
        /// alone.
        /// </summary>
        private void CleanUpStream()
        {
            if (writer.IsValueCreated)
            {
                writer.Value.Dispose();
            }

            if (zipStream.IsValueCreated)
            {
                zipStream.Value.Dispose();
            }

            if (stream.IsValueCreated)
            {
                stream.Value.Dispose();
            }
        }

        private FileStream CreateStream()
        {
            // FileMode.Create overwrites any temp file left from an earlier run.
            return new FileStream(GetTempSnapshotPath(), FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        private GZipStream CreateZipStream()
        {
            return new GZipStream(stream.Value, CompressionMode.Compress);
        }
    }
}
