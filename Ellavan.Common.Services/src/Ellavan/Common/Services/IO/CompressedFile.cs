/*
 * Compresses files with gzip, packs a file into a single-entry zip archive, and opens files for
 * reading whether or not they are gzip-compressed. The static compressors delete any existing
 * archive first, and the in-place and temp-file variants finish by moving or replacing files. An
 * instance holds one path. Its open methods call IsFileCompressed to test the first two bytes,
 * then open the file directly, decompress while the caller reads, or expand it to a temporary copy
 * deleted when the returned stream closes.
 */
using System;
using System.IO;
using System.Threading;

namespace Ellavan.Common.Services.IO
{
    public class CompressedFile
    {
        private string filename;
        private bool compressed;
        public CompressedFile(string filename)
        {
            this.filename = filename;
            this.compressed = false;
        }
        /// <summary>
        /// In-place compression: the gzip data goes to a sibling with ".compressed" appended, the
        /// original is deleted and the sibling takes its name.
        /// </summary>
        public static void Compess(string source)
        {
            string archive = source + ".compressed";
            Compress(source, archive);
            File.Delete(source);
            File.Move(archive, source);
        }

        /// <summary>
        /// With useTempFile the archive is built under a path FileHelper derives from the archive
        /// name and moved into place only once compression finishes.
        /// </summary>
        public static void Compress(string source, string archive, bool useTempFile = false) {
            if (!useTempFile)
            {
                // Two string arguments bind to the overload without the optional flag, so this
                // does not recurse.
                Compress(source, archive);
                return;
            }
            string path = FileHelper.GetTempFilePathByFile(archive);
            Compress(source, path);
            File.Move(path, archive);
        }
        /// <summary>
        /// The source is copied through the gzip stream in 4096-byte chunks until Read returns 0.
        /// The gzip stream, as the outer using, is disposed last.
        /// </summary>
        public static void Compress(string source, string archive) {
            if (File.Exists(archive))
            {
                File.Delete(archive);
            }
            using (var arc = new Ellavan.Common.Compression.GZipStream(archive, Ellavan.Common.Compression.CompressionMode.Compress, Ellavan.Common.Compression.CompressionLevel.Default))
            using (FileStream fileToCompress = File.OpenRead(source))
            {
                byte[] buffer = new byte[4096];
                int numRead;
                while ((numRead = fileToCompress.Read(buffer, 0, buffer.Length)) != 0)
                {
                    arc.Write(buffer, 0, numRead);
                }
            }
        }

        /// <summary>
        /// The single entry is named after the source file without its directory. It records the
        /// source's last write time and length before its data is copied in.
        /// </summary>
        public static void ZipCompess(string source, string archive)
        {
            if (File.Exists(archive))
            {
                File.Delete(archive);
            }
            using (var arc = new Ellavan.Common.Compression.ZipArchiveStream(archive, Ellavan.Common.Compression.CompressionMode.Compress, true))
            {
                FileInfo sourceFile = new FileInfo(source);
                Ellavan.Common.Compression.ZipArchiveEntry entry = new Ellavan.Common.Compression.ZipArchiveEntry(sourceFile.Name, false);
                entry.ModifiedTime = sourceFile.LastWriteTime;
                entry.UnCompressedSize = sourceFile.Length;
                arc.PutNextEntry(entry);
                byte[] buffer = new byte[4096];

                using (FileStream fileToCompress = File.OpenRead(source))
                {
                    Ellavan.Common.Compression.ZipStreamUtils.Copy(fileToCompress, arc, buffer);
                }
            }
        }
        
        /// <summary>
        /// Unlike Compess, File.Replace swaps the original for the ".compressed" file in one call,
        /// with no backup kept.
        /// </summary>
        public static void Compress(string fileName)
        {
            CompressedFile.Compress(fileName, fileName + ".compressed");
            File.Replace(fileName + ".compressed", fileName, null);
        }
        /// <summary>
        /// Nothing is written to disk: a gzip file comes back as a stream that decompresses from
        /// the path as it is read, and a plain file as a shared read-only FileStream.
        /// </summary>
        public Stream GetStreamWithoutDecompress()
        {
            Stream fileStream  = null;
            try
            {
                compressed = IsFileCompressed(this.filename);
                if (compressed)
                {
                    fileStream = new Ellavan.Common.Compression.GZipStream(filename, Ellavan.Common.Compression.CompressionMode.Decompress, Ellavan.Common.Compression.CompressionLevel.Default);
                }
                else
                {
                    fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("ERROR: Can't open {0}, {1}", this.filename, ex.ToString());
                throw;
            }
            return fileStream;
        }
        /// <summary>
        /// Disposing the returned reader closes the underlying stream and so, for a compressed
        /// file, deletes its temporary copy.
        /// </summary>
        public StreamReader BeginUsingStreamReader(System.Text.Encoding encoding)
        {
            return new StreamReader(this.BeginUsingStream(),encoding);
        }
        /// <summary>
        /// No encoding given (011's snapshot readers): StreamReader's own, UTF-8 unless the file
        /// starts with a byte order mark.
        /// </summary>
        public StreamReader BeginUsingStreamReader()
        {
            return new StreamReader(this.BeginUsingStream());
        }
        public StreamReader BeginUsingStreamReaderStd(System.Text.Encoding encoding)
        {
            return new StreamReader(this.BeginUsingStreamStd(), encoding);
        }
        /// <summary>
        /// A compressed file is expanded into a new file from Path.GetTempFileName. That copy is
        /// reopened with DeleteOnClose, so the caller's Dispose removes it.
        /// </summary>
        public FileStream BeginUsingStream()
        {
            FileStream fileStream = null;
            string tempFile = string.Empty;
            try
            {
                compressed = IsFileCompressed(this.filename);
                if (compressed)
                {
                    tempFile = Path.GetTempFileName();
                    using (var arc = new Ellavan.Common.Compression.GZipStream(this.filename, Ellavan.Common.Compression.CompressionMode.Decompress, Ellavan.Common.Compression.CompressionLevel.Default))
                    using (BinaryReader reader = new BinaryReader(arc))
                    using (FileStream stream = new FileStream(tempFile, FileMode.OpenOrCreate))
                    {
                        byte[] buffer = new byte[4096];
                        int readCount;
                        while ((readCount = reader.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            stream.Write(buffer, 0, readCount);
                        }
                        // From here the instance's filename names the temp copy, so later calls on
                        // this instance work on that copy.
                        filename = tempFile;
                    }
                    fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose);
                }
                else
                {
                    fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
            }
            catch (Exception ex)
            {
                // When compressed, the temp path is logged and the copy is removed if present. A
                // failure to delete is only traced, so the original exception is the one rethrown.
                System.Diagnostics.Trace.TraceError("ERROR: Can't open {0}, {1}", compressed?tempFile:filename, ex.ToString());
                try
                {
                    if (compressed && File.Exists(tempFile))
                        File.Delete(tempFile);
                }
                catch (Exception exchild)
                {
                    System.Diagnostics.Trace.TraceError("ERROR: Can't delete {0}, {1}", tempFile, exchild.ToString());
                }
                throw;
            }
            return fileStream;
        }
        /// <summary>
        /// Same flow as BeginUsingStream, but the expansion uses System.IO.Compression.GZipStream
        /// over a shared read-only FileStream.
        /// </summary>
        public FileStream BeginUsingStreamStd()
        {
            FileStream fileStream = null;
            string tempFile = string.Empty;
            try
            {
                compressed = IsFileCompressed(this.filename);
                if (compressed)
                {
                    tempFile = Path.GetTempFileName();
                    using (FileStream gZipRead = new FileStream(this.filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (System.IO.Compression.GZipStream arc = new System.IO.Compression.GZipStream(gZipRead, System.IO.Compression.CompressionMode.Decompress))
                    using (BinaryReader reader = new BinaryReader(arc))
                    using (FileStream stream = new FileStream(tempFile, FileMode.OpenOrCreate))
                    {
                        byte[] buffer = new byte[4096];
                        int readCount;
                        while ((readCount = reader.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            stream.Write(buffer, 0, readCount);
                        }
                        filename = tempFile;
                    }
                    fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose);
                }
                else
                {
                    fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("ERROR: Can't open {0}, {1}", compressed ? tempFile : filename, ex.ToString());
                try
                {
                    if (compressed && File.Exists(tempFile))
                        File.Delete(tempFile);
                }
                catch (Exception exchild)
                {
                    System.Diagnostics.Trace.TraceError("ERROR: Can't delete {0}, {1}", tempFile, exchild.ToString());
                }
                throw;
            }
            return fileStream;
        }
        /// <summary>
        /// True only when the file's first two bytes are the gzip signature 31, 139. A file shorter
        /// than two bytes gives false, as ReadByte returns -1 at the end. A missing file makes
        /// File.Open throw.
        /// </summary>
        public static bool IsFileCompressed(string filename)
        {
            
            int[] compressHeader = new int[] {31, 139};
            bool result = true;
            
              // The named mutex is keyed on the SHA1 hash of the path string, so checks of the
              // same path string wait for each other.
              string key = Ellavan.Common.Services.Security.Hash.CreateSHA1Hash(filename);
             

            using (Mutex mutex = new Mutex(false, key.ToString()))
            {
                try
                {
                    // An exception from WaitOne is swallowed and the check runs anyway; an
                    // abandoned mutex raises AbandonedMutexException yet grants ownership.
                    mutex.WaitOne();
                }
                catch
                {
                    
                }

                try
                {
                    using (FileStream srcFile = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        foreach (int b in compressHeader)
                        {
                            if (b != srcFile.ReadByte())
                            {
                                result = false;
                                break;
                            }
                        }
                        
                    }
                }
                finally
                {
                    // ReleaseMutex throws when the thread does not own the mutex, as after a
                    // failed wait. That exception is ignored so it cannot replace the result or a
                    // read error.
                    try
                    {
                        mutex.ReleaseMutex();
                    }
                    catch
                    { }              
                }
            }

            return result;

        }
        /// <summary>
        /// FileMode.Create creates or truncates destination before the gzip content is copied in.
        /// </summary>
        private static void InnerDecompress(string filePath, string destination)
        {
            using (Ellavan.Common.Compression.GZipStream c_in = new Ellavan.Common.Compression.GZipStream(filePath, Ellavan.Common.Compression.CompressionMode.Decompress, Ellavan.Common.Compression.CompressionLevel.Default))
            using (BinaryReader br = new BinaryReader(c_in))
            using (FileStream c_out = new FileStream(destination, FileMode.Create))
            {
                byte[] buffer = new byte[4096];
                int readCount;
                while ((readCount = br.Read(buffer, 0,
                  buffer.Length)) != 0)
                {
                    c_out.Write(buffer, 0, readCount);
                }
            }
        }

        /// <summary>
        /// A missing source returns silently. A gzip source is expanded straight into destination
        /// or, with useTempFile, into a FileHelper temp path moved there only after expansion
        /// succeeds. A plain source is moved, not copied, so it is gone from its old path.
        /// </summary>
        public static void DecompressTo(string compressedFilePath, string destination, bool useTempFile = false) {
            if (compressedFilePath == null)
            {
                throw new ArgumentNullException("sourcePath");
            } 
            if (destination == null)
            {
                throw new ArgumentNullException("targetPath");
            }
            if (!File.Exists(compressedFilePath))
            {
                return;
            }

            if (IsFileCompressed(compressedFilePath))
            {
                if (!useTempFile)
                {
                    System.Diagnostics.Trace.TraceInformation("CompressedFile.DecompressTo, Decompress file from " + compressedFilePath + " to " + destination + " creating...");
                    InnerDecompress(compressedFilePath, destination);
                    return;
                }
                System.Diagnostics.Trace.TraceInformation("CompressedFile.DecompressTo, Decompress file from " + compressedFilePath + " to " + destination + " WITHOUT temp file");
                
                string path = FileHelper.GetTempFilePathByFile(destination);
                System.Diagnostics.Trace.TraceInformation("CompressedFile.DecompressTo, Temp file is  " + path +" creating...");
                try {
                    InnerDecompress(compressedFilePath, path);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError("CompressedFile.DecompressTo, Excepion during InnerDecompress:" + ex.ToString());
                    // A failed expansion leaves no temp file behind; the exception is rethrown
                    // after cleanup.
                    FileHelper.DeleteFileSafe(path);
                    System.Diagnostics.Trace.TraceInformation("CompressedFile.DecompressTo, Tmp file '" + path + "' was deleted");
                    throw;
                }
                File.Move(path, destination);
                return;
            }
            // The destination directory is created if needed before the plain file is moved.
            FileHelper.EnsureDirectory(Path.GetDirectoryName(destination));
            File.Move(compressedFilePath, destination);
        }
    }
}
