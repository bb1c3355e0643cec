/*
 * Writes items as bytes into entries of a new zip file. The file and compressing stream are
 * created on the first PutEntry or Write, and each Write converts the item with the binary
 * provider and writes its bytes to the stream's current entry, the one PutEntry last opened.
 */
using System;
using System.IO;
using Ellavan.Common.Compression;

namespace SCMLib.Streams.Util.Writers {
    public class ZipWriter<T> : IOutputConveyer<T>, IDisposable {
        readonly IBinaryProvider<T> tba;
        ZipArchiveStream zipOutput;
        bool isInitialized;
        readonly string fullFileName;

        public ZipWriter(string fullFileName, IBinaryProvider<T> tba) {
            this.fullFileName = fullFileName;
            this.tba = tba;
        }

        public string FullFileName { get { return this.fullFileName; } }

        public void PutEntry(string entryName) {
            Initialize();
            var entry = new ZipArchiveEntry(ZipArchiveEntry.CleanEntryName(entryName), CompressionLevel.Default, false);
            zipOutput.PutNextEntry(entry);
        }

        public virtual void Write(T t) {
            Initialize();
            var buffer = tba.ToByteArray(t);
            zipOutput.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Flush and Close do nothing if nothing has been written.
        /// </summary>
        public void Flush() {
            if (zipOutput == null) {
                return;
            }
            zipOutput.Flush();
        }

        public void Close() {
            if (zipOutput == null) {
                return;
            }
            zipOutput.Flush();
            if (zipOutput == null) {
                return;
            }
            zipOutput.Close();
        }

        public void Dispose() {
            zipOutput?.Dispose();
        }

        private void Initialize() {
            if (isInitialized) {
                return;
            }
            CreateEmptyFile();
            zipOutput = new ZipArchiveStream(FullFileName, CompressionMode.Compress, true);
            isInitialized = true;
        }

        /// <summary>
        /// FileMode.CreateNew throws if the file already exists, so a writer never starts on an
        /// existing path. The probe file is then deleted before the zip stream opens the path.
        /// </summary>
        private void CreateEmptyFile() {
            // create file
            using (new FileStream(FullFileName, FileMode.CreateNew)) { }
            File.Delete(FullFileName);
        }
    }
}
