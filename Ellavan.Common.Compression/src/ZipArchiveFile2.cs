/*
 * Reads and writes zip archives. ZipArchiveFile2 opens a file and scans every entry header once
 * through a decompressing ZipArchiveStream. The scan builds a name-keyed catalog that holds each
 * entry's compressed-data offset. Each EntryStream then inflates one entry by reading from that
 * offset through a shared, locked file handle, and checks the CRC-32 when the data ends.
 * ZipArchiveStream is a forward-only stream that wraps either an entry reader or an entry writer,
 * chosen by its mode. ZipArchiveSamples uses it to pack a folder tree with relative '/' entry
 * names and to unpack an archive into a folder, and two small helpers turn strings into
 * zero-terminated bytes and convert dates to and from tm_zip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Compression.Resources;
using Ellavan.Common.Compression.Zlib.Checksum;
using Ellavan.Common.Compression.Zlib.Deflate;

namespace Ellavan.Common.Compression
{
    /// <summary>
    /// Must be disposed to release the file handle; after Dispose, every public member except
    /// IsDisposed, Close and Dispose throws ObjectDisposedException.
    /// </summary>
    public class ZipArchiveFile2 : IDisposable
    {
        private bool _isDisposed;
        /// <summary>
        /// Catalog record holding the entry's header properties plus the absolute file offset where
        /// its compressed data begins, fixed at construction.
        /// </summary>
        private sealed class ZipEntryInfo : ZipArchiveEntry
        {
            private readonly long m_DataOffset;

            /// <summary>
            /// dataOffset is the reader position reported right after this entry's header was read
            /// in CatalogZipEntries.
            /// </summary>
            public ZipEntryInfo(ZipArchiveEntry entry, long dataOffset) : this(entry)
            {
                m_DataOffset = dataOffset;
            }

            /// <summary>
            /// Takes over each header property from the entry the scan returned, so the catalog
            /// keeps its own object rather than the one the reader handed out.
            /// </summary>
            private ZipEntryInfo(ZipArchiveEntry entry) : base(entry.Name, entry.Level, entry.IsDirectory)
            {
                Comment = entry.Comment;
                ModifiedTime = entry.ModifiedTime;
                UnCompressedSize = entry.UnCompressedSize;
                CompressedSize = entry.CompressedSize;
                FileAttributes = entry.FileAttributes;
                ExtraField = entry.ExtraField;
                Crc = entry.Crc;
            }

            public long GetDataOffset()
            {
                return m_DataOffset;
            }
        }

        /// <summary>
        /// Each GetInputStream call creates a fresh instance, so two streams over the same entry
        /// keep separate positions, inflaters and checksums. They share only the owner's
        /// ZipFileFast.
        /// </summary>
        private sealed class EntryStream : Stream
        {
#pragma warning disable IDE1006 // Naming Styles
            private bool _isDisposed;
            /// <summary>
            /// Compressed bytes of the entry not yet fetched; once CompressedSize bytes have been
            /// read it is zero and ReadCompressedBytes returns 0.
            /// </summary>
            private long _compressedDataLeft;
            /// <summary>
            /// Absolute file offset of the next compressed byte to fetch, not a position in the
            /// uncompressed output, which is why Position is unsupported.
            /// </summary>
            private long _position;
#pragma warning restore IDE1006 // Naming Styles
            /// <summary>
            /// Running CRC-32 over every uncompressed byte handed to callers so far.
            /// </summary>
            private readonly Crc32 m_Cr32;
            private readonly Inflater m_Inflater;
            private readonly ZipArchiveFile2 m_Owner;
            private readonly ZipEntryInfo m_Entry;

            public EntryStream(ZipArchiveFile2 owner, ZipEntryInfo entry) : this()
            {
                m_Entry = entry;
                m_Owner = owner;

                _position = entry.GetDataOffset();
                _compressedDataLeft = entry.CompressedSize;
            }

            private EntryStream()
            {
                m_Cr32 = new Crc32();
                // Raw mode because zip entries carry deflate data with no zlib header or trailer.
                m_Inflater = new Inflater(DeflateMode.RAW_DEFLATE);
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;

            public override long Length => throw new NotSupportedException();

            public override long Position
            {
                get => throw new NotSupportedException();
                set => throw new NotSupportedException();
            }

            /// <summary>
            /// Fills the caller's range until count is used up or the inflater reports the end of
            /// the entry's data. It returns fewer bytes only at that end, and returns 0 once
            /// finished or when count is 0.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                ThrowOnDisposed();

                var totalRead = 0;
                var startOffset = offset;

                while (count > 0 && !m_Inflater.IsFinished)
                {
                    var noInput = false;
                    if (m_Inflater.IsNeedingInput)
                    {
                        // Compressed input is fetched in chunks of up to 16384 bytes, and only
                        // after the inflater has used up its previous input.
                        var readBuffer = new byte[16384];
                        var bytesRead = ReadCompressedBytes(readBuffer);
                        // Zero bytes means all CompressedSize bytes have already been fed or the
                        // file gave no more.
                        noInput = bytesRead == 0;

                        m_Inflater.SetInput(readBuffer, 0, bytesRead);
                    }

                    var inflateResult = m_Inflater.Inflate(buffer, offset, count);

                    // With no input left, inflate may still hand out output it holds back; a call
                    // that gives nothing and does not finish means the entry's data is cut short.
                    if (noInput && inflateResult == 0 && !m_Inflater.IsFinished)
                    {
                        throw new EndOfStreamException();
                    }

                    // Example: with count 4096 and inflateResult 1000, the next Inflate writes at
                    // offset + 1000 with 3096 bytes of room.
                    offset += inflateResult;
                    count -= inflateResult;
                    totalRead += inflateResult;
                }

                // Only this call's output, starting at the caller's original offset, is added, so
                // the checksum builds up across calls in stream order.
                m_Cr32.Update(buffer, startOffset, totalRead);
                // The check takes effect only once the inflater is finished, so a mismatch
                // surfaces on the Read that delivers the entry's last bytes, after they are
                // already in the buffer.
                ThrowOnCrcMismatch();

                return totalRead;
            }

            private int ReadCompressedBytes(byte[] buffer)
            {
                // Example: 40000 compressed bytes left with a 16384-byte buffer gives reads of
                // 16384, 16384 and 7232, then 0.
                var bytesToRead = _compressedDataLeft > buffer.Length ? buffer.Length : (int)_compressedDataLeft;
                // Goes through the owner's locked reader with an explicit position, so other
                // streams moving the shared file handle between calls do not affect this one.
                var bytesRead = m_Owner.m_ZipFileFast.Read(buffer, 0, bytesToRead, _position);

                _compressedDataLeft -= bytesRead;
                _position += bytesRead;

                return bytesRead;
            }

            /// <summary>
            /// Repeat calls return at once. It releases only the inflater; the archive's file
            /// handle belongs to ZipArchiveFile2.
            /// </summary>
            public override void Close()
            {
                if (_isDisposed)
                {
                    return;
                }

                m_Inflater.Dispose();

                base.Close();
                _isDisposed = true;
            }

            private void ThrowOnDisposed()
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }
            }

            /// <summary>
            /// Compares against the CRC stored in the entry header; before the end of data the
            /// running value is partial, so nothing is compared.
            /// </summary>
            private void ThrowOnCrcMismatch()
            {
                if (m_Inflater.IsFinished)
                {
                    if (m_Cr32.Value != m_Entry.Crc)
                    {
                        throw new InvalidDataException(string.Format(
                                    CompressionResource.InvalidChecksum,
                                    m_Entry.Name,
                                    m_Owner.m_FilePath));
                    }
                }
            }

            #region Unsupported Operations
            /// <summary>
            /// Nothing is buffered for output, so Flush has nothing to do.
            /// </summary>
            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }
            #endregion
        }

        /// <summary>
        /// One FileStream shared by all entry streams of an archive; every read names its absolute
        /// position and runs under a lock.
        /// </summary>
        private sealed class ZipFileFast : IDisposable
        {
#pragma warning disable IDE1006 // Naming Styles
            private bool _isDisposed;
#pragma warning restore IDE1006 // Naming Styles
            /// <summary>
            /// One lock covers both the seek-then-read pair and disposal.
            /// </summary>
            private readonly object m_ReadLock;
            private readonly FileStream m_ReadStream;

            public ZipFileFast(string filename)
            {
                m_ReadStream = File.OpenRead(filename);
                m_ReadLock = new object();
            }

            /// <summary>
            /// Returns however many bytes the FileStream gives, which can be fewer than count, and
            /// 0 at end of file.
            /// </summary>
            public int Read(byte[] buffer, int offset, int count, long position)
            {
                lock (m_ReadLock)
                {
                    ThrowOnDisposed();

                    return DoRead(buffer, offset, count, position);
                }
            }

            /// <summary>
            /// Taking the same lock makes disposal wait for a read in progress; reads that come
            /// afterwards throw ObjectDisposedException.
            /// </summary>
            public void Dispose()
            {
                lock (m_ReadLock)
                {
                    DoDispose();
                }
            }

            private int DoRead(byte[] buffer, int offset, int count, long position)
            {
                // Seek and read must stay together under the lock, because another thread's seek
                // in between would make this read come from the wrong offset.
                m_ReadStream.Seek(position, SeekOrigin.Begin);

                var bytesRead = m_ReadStream.Read(buffer, offset, count);

                return bytesRead;
            }

            private void DoDispose()
            {
                if (_isDisposed)
                {
                    return;
                }

                m_ReadStream.Dispose();
                _isDisposed = true;
            }

            private void ThrowOnDisposed()
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }
            }
        }

        /// <summary>
        /// Used only in the checksum error message.
        /// </summary>
        private readonly string m_FilePath;
        /// <summary>
        /// Keyed by entry name with the default ordinal, case-sensitive comparer; built once in the
        /// constructor and not changed afterwards.
        /// </summary>
        private readonly Dictionary<string, ZipEntryInfo> m_Entries;
        private readonly ZipFileFast m_ZipFileFast;

        /// <summary>
        /// Opens the file for random reads, then scans all headers. If either step throws, Dispose
        /// closes whatever was already opened before the exception is rethrown.
        /// </summary>
        public ZipArchiveFile2(string filename)
        {
            try
            {
                m_FilePath = filename;
                m_ZipFileFast = new ZipFileFast(filename);
                m_Entries = CatalogZipEntries(filename);
            }
            catch
            {
                Dispose();

                throw;
            }
        }

        #region Dispose Pattern
        public bool IsDisposed => _isDisposed;

        private void SetDisposed(bool value)
        {
            _isDisposed = value;
        }
        #endregion

        public long EntriesCount
        {
            get
            {
                ThrowOnDisposed();

                return m_Entries.Count;
            }
        }

        /// <summary>
        /// Being an iterator, its disposed check runs when enumeration begins, not when the method
        /// is called. Entries come in dictionary enumeration order, which GetInputStream(long) also
        /// counts in.
        /// </summary>
        public IEnumerable<ZipArchiveEntry> GetEntries()
        {
            ThrowOnDisposed();

            foreach (var entry in m_Entries.Values)
            {
                yield return entry;
            }
        }

        /// <summary>
        /// Returns null for an unknown name; otherwise it returns the catalog's own ZipEntryInfo
        /// object.
        /// </summary>
        public ZipArchiveEntry GetEntry(string name)
        {
            ThrowOnDisposed();

            return GetZipEntry(name);
        }

        /// <summary>
        /// Returns null when no entry has that name; otherwise returns a new stream that starts at
        /// the beginning of the entry's data.
        /// </summary>
        public Stream GetInputStream(string entryName)
        {
            ThrowOnDisposed();

            var entry = GetZipEntry(entryName);

            if (entry == null)
            {
                return null;
            }

            return CreateEntryStream(entry);
        }

        /// <summary>
        /// Indices at or above EntriesCount give null; each call walks the enumerator from the
        /// first entry, so the cost grows with the index.
        /// </summary>
        public Stream GetInputStream(long entryIndex)
        {
            ThrowOnDisposed();

            if (entryIndex >= m_Entries.Count)
            {
                return null;
            }

            using (var entriesEnumerator = m_Entries.GetEnumerator())
            {
                // Starting at -1 makes index 0 take exactly one MoveNext, and index 2 take three.
                var counter = -1;

                while (counter < entryIndex)
                {
                    if (!entriesEnumerator.MoveNext())
                    {
                        return null;
                    }

                    counter++;
                }

                return CreateEntryStream(entriesEnumerator.Current.Value);
            }
        }

        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// A second call returns at once. Entry streams already handed out stay open, but their
        /// next fetch of compressed data throws ObjectDisposedException from ZipFileFast.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            // Null-conditional because the constructor's catch calls Dispose even when opening the
            // file threw before this field was set.
            m_ZipFileFast?.Dispose();

            SetDisposed(true);
        }

        /// <summary>
        /// A null name throws ArgumentNullException from the dictionary rather than returning null.
        /// </summary>
        private ZipEntryInfo GetZipEntry(string name)
        {
            if (!m_Entries.ContainsKey(name))
            {
                return null;
            }

            return m_Entries[name];
        }

        private Stream CreateEntryStream(ZipEntryInfo entry)
        {
            return new EntryStream(this, entry);
        }

        private void ThrowOnDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        /// <summary>
        /// Opens a separate decompressing ZipArchiveStream over the same file and walks the headers
        /// once. Right after GetNextEntry returns, the reader's position is stored as that entry's
        /// data offset. A repeated name makes Dictionary.Add throw ArgumentException, which fails
        /// the constructor.
        /// </summary>
        private static Dictionary<string, ZipEntryInfo> CatalogZipEntries(string filename)
        {
            var result = new Dictionary<string, ZipEntryInfo>();
            
            using (var zipStream = new ZipArchiveStream(filename, CompressionMode.Decompress))
            {
                ZipArchiveEntry entry;

                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    result.Add(entry.Name, new ZipEntryInfo(entry, zipStream.GetPosition()));
                }
            }
            
            return result;
        }
    }

    /// <summary>
    /// The mode fixes at construction whether a reader or a writer exists. Members of the other
    /// direction throw NotSupportedException, and Length, Position, Seek and SetLength always
    /// throw.
    /// </summary>
    public class ZipArchiveStream : Stream
    {
        private CompressionMode m_Mode;
        private IZipInputReader m_InputReader;
        private IZipOutputWriter m_OutputWriter;

        public ZipArchiveStream(string fileName, CompressionMode mode, bool useZip64 = true)
        {
            SetMode(mode);
            InitializeStream(fileName, mode, useZip64);
        }

        public override bool CanRead => GetMode() == CompressionMode.Decompress;

        public override bool CanWrite => (GetMode() == CompressionMode.Compress
                                            || GetMode() == CompressionMode.CompressAddInZip);

        public override bool CanSeek => false;

        /// <summary>
        /// Throws NotSupportedException unless the stream was opened with Decompress.
        /// </summary>
        public bool Available
        {
            get
            {
                ThrowOnCannotRead();

                return GetInputReader().Available;
            }
        }

        /// <summary>
        /// ZipArchiveSamples calls this before copying a file's bytes into the stream with Write.
        /// </summary>
        public void PutNextEntry(ZipArchiveEntry archiveEntry)
        {
            ThrowOnCannotWrite();

            GetOutputWriter().PutNextEntry(archiveEntry);
        }

        /// <summary>
        /// Returns null after the last entry, which ends the loops in CatalogZipEntries and
        /// UnZipDirectory.
        /// </summary>
        public ZipArchiveEntry GetNextEntry()
        {
            ThrowOnCannotRead();

            return GetInputReader().GetNextEntry();
        }

        #region System.IO.Stream
        private void ThrowOnCannotWrite()
        {
            if (!CanWrite)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// UnZipDirectory reads an entry's bytes through this right after GetNextEntry returned
        /// that entry.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            ThrowOnCannotRead();

            return GetInputReader().Read(buffer, offset, count);
        }

        private void ThrowOnCannotRead()
        {
            if (!CanRead)
            {
                throw new NotSupportedException();
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            ThrowOnCannotWrite();

            GetOutputWriter().Write(buffer, offset, count);
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }

            set { throw new NotSupportedException(); }
        }
        #endregion System.IO.Stream

        /// <summary>
        /// CatalogZipEntries calls this after each GetNextEntry to record where the entry's data
        /// begins.
        /// </summary>
        internal long GetPosition()
        {
            ThrowOnCannotRead();

            return GetInputReader().GetPosition();
        }

        /// <summary>
        /// Disposes whichever of reader or writer the mode created; the other stays null and is
        /// skipped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ShutdownStream();

            base.Dispose(disposing);
        }

        private void ShutdownStream()
        {
            if (GetInputReader() != null)
            {
                GetInputReader().Dispose();
            }

            if (GetOutputWriter() != null)
            {
                GetOutputWriter().Dispose();
            }
        }

        /// <summary>
        /// Only the two compress modes map to an AppendMode; anything else throws, though
        /// InitializeStream calls this only for those two.
        /// </summary>
        private static AppendMode ConvertModeToAppendMode(CompressionMode mode)
        {
            if (mode == CompressionMode.Compress)
            {
                return AppendMode.Create;
            }

            if (mode == CompressionMode.CompressAddInZip)
            {
                return AppendMode.AddInZip;
            }

            throw new ArgumentException(
                string.Format(ZipStreamResources.InvalidModeForPacking, ZipStreamResources.UnknownCompressionMode, mode),
                nameof(mode));
        }

        private CompressionMode GetMode()
        {
            return m_Mode;
        }

        private void SetMode(CompressionMode mode)
        {
            m_Mode = mode;
        }

        private IZipInputReader GetInputReader()
        {
            return m_InputReader;
        }

        private void SetInputReader(IZipInputReader reader)
        {
            m_InputReader = reader;
        }

        private IZipOutputWriter GetOutputWriter()
        {
            return m_OutputWriter;
        }

        private void SetOutputWriter(IZipOutputWriter writer)
        {
            m_OutputWriter = writer;
        }

        /// <summary>
        /// useZip64 picks the 64-bit or 32-bit native compressor or decompressor. Any mode other
        /// than Compress and CompressAddInZip gets a reader.
        /// </summary>
        private void InitializeStream(string fileName, CompressionMode mode, bool useZip64)
        {
            if (mode == CompressionMode.Compress || mode == CompressionMode.CompressAddInZip)
            {
                var appendMode = ConvertModeToAppendMode(mode);
                var deflater = useZip64 ? (IZipNativeCompressor)new ZipNativeCompressor64() : new ZipNativeCompressor32();
                SetOutputWriter(new ZipOutputWriter(fileName, appendMode, deflater));
            }
            else
            {
                var inflater = useZip64 ? (IZipNativeDecompressor)new ZipNativeDecompressor64() : new ZipNativeDecompressor32();
                SetInputReader(new ZipInputReader(fileName, inflater));
            }
        }
    }

    public class ZipArchiveSamples
    {
        private readonly string m_FileName;
        /// <summary>
        /// Set only while ZipDirectory runs, so GetEntryName can make names relative to the zipped
        /// folder; otherwise it is null and entry names become bare file names.
        /// </summary>
        private string m_RootDirectory;

        public ZipArchiveSamples(string archive)
        {
            m_FileName = archive;
        }

        /// <summary>
        /// Replaces any existing archive, then walks the folder recursively. Empty subfolders
        /// produce no entries, because only files are added.
        /// </summary>
        public void ZipDirectory(string targetDirectory)
        {
            if (File.Exists(m_FileName))
            {
                File.Delete(m_FileName);
            }

            m_RootDirectory = targetDirectory;

            using (var zipStream = new ZipArchiveStream(m_FileName, CompressionMode.Compress))
            {
                ProcessDirectory(targetDirectory, zipStream);
            }

            m_RootDirectory = null;
        }

        /// <summary>
        /// Recreates the target folder, then writes each file entry to its path below it. Directory
        /// entries are skipped, since parent folders are created from file paths.
        /// </summary>
        public void UnZipDirectory(string targetDirectory)
        {
            if (Directory.Exists(targetDirectory))
            {
                Directory.Delete(targetDirectory);
            }

            Directory.CreateDirectory(targetDirectory);

            using (var zipStream = new ZipArchiveStream(m_FileName, CompressionMode.Decompress))
            {
                ZipArchiveEntry entry;

                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    if (entry.IsDirectory)
                    {
                        continue;
                    }

                    var fullFileName = GetEntryFilePath(targetDirectory, entry.Name);

                    var buffer = new byte[4096];

                    // A name such as "sub/a.txt" needs "sub" to exist before File.Create can make
                    // the file.
                    Directory.CreateDirectory(Path.GetDirectoryName(fullFileName));

                    using (var destinationFileStream = File.Create(fullFileName))
                    {
                        // Reading from the archive stream yields the data of the entry
                        // GetNextEntry just returned.
                        ZipStreamUtils.Copy(zipStream, destinationFileStream, buffer);
                    }
                }
            }
        }

        /// <summary>
        /// Trimming and then adding one separator makes the base end in exactly one separator, so a
        /// sibling "C:\out2" is not taken as inside "C:\out". Example: target "C:\out" and entry
        /// "../x.txt" resolve to "C:\x.txt", which does not start with "C:\out\", so
        /// InvalidDataException is thrown.
        /// </summary>
        private static string GetEntryFilePath(string targetDirectory, string entryName)
        {
            var basePath = Path.GetFullPath(targetDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));

            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(string.Format("Entry '{0}' is outside the target directory.", entryName));
            }

            return fullPath;
        }

        /// <summary>
        /// Adds each folder's files before its subfolders, depth first. Entry names are relative
        /// only while m_RootDirectory is set.
        /// </summary>
        public void ProcessDirectory(string targetDirectory, ZipArchiveStream zipStream)
        {
            var files = Directory.GetFiles(targetDirectory);

            foreach (var fileName in files)
            {
                ProcessFile(fileName, zipStream);
            }

            var directories = Directory.GetDirectories(targetDirectory);

            foreach (var directory in directories)
            {
                ProcessDirectory(directory, zipStream);
            }
        }

        private void ProcessFile(string fileName, ZipArchiveStream zipStream)
        {
            // This is an ordinal string comparison, so the archive is skipped only when m_FileName
            // is spelled as Directory.GetFiles spells the path, that is, combined with the folder
            // passed in.
            if (m_FileName.Equals(fileName))
            {
                return;
            }

            AddFileInZipStreaming(fileName, m_FileName, zipStream);
        }

        /// <summary>
        /// Example: root "C:\data" and file "C:\data\sub\a.txt" give "sub/a.txt". A null root, or a
        /// file outside the root, gives just "a.txt".
        /// </summary>
        private static string GetEntryName(string rootDirectory, FileInfo fileInfo)
        {
            if (rootDirectory == null)
            {
                return fileInfo.Name;
            }

            var basePath = Path.GetFullPath(rootDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            if (!fileInfo.FullName.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                return fileInfo.Name;
            }

            return fileInfo.FullName.Substring(basePath.Length).Replace(Path.DirectorySeparatorChar, '/');
        }

        private void AddFileInZipStreaming(string filePath, string archiveName, ZipArchiveStream zipStream)
        {
            var fileInfo = new FileInfo(filePath);

            // The path relative to the zipped folder is stored with '/' separators, so subfolders
            // keep their structure and same-named files in different folders stay distinct.
            var entry = new ZipArchiveEntry(GetEntryName(m_RootDirectory, fileInfo), false)
            {
                ModifiedTime = fileInfo.LastWriteTime,
                UnCompressedSize = fileInfo.Length
            };

            // The header carries the size read from the file info before the data is copied.
            zipStream.PutNextEntry(entry);

            var buffer = new byte[4096];

            using (var sourceFileStream = File.OpenRead(filePath))
            {
                ZipStreamUtils.Copy(sourceFileStream, zipStream, buffer);
            }
        }
    }

    /// <summary>
    /// Null or empty input yields an empty array with no terminator. Otherwise a trailing '\0' is
    /// appended before encoding, which gives one zero byte in UTF-8 and two in UTF-16.
    /// </summary>
    internal static class ZipBytesConvertor
    {
        public static byte[] ConvertToUtf8(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return new byte[0];
            }

            return System.Text.Encoding.UTF8.GetBytes(value + "\0");
        }

        public static byte[] ConvertToUnicode(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return new byte[0];
            }

            // Encoding.Unicode is UTF-16 little-endian, two bytes per character.
            return System.Text.Encoding.Unicode.GetBytes(value + "\0");
        }
    }

    internal static class ZipDateConvertor
    {
        /// <summary>
        /// tm_mon counts months 0 to 11, so March becomes 2, while tm_year keeps the full year.
        /// Milliseconds are dropped.
        /// </summary>
        public static tm_zip ConvertTo(DateTime date)
        {
            var tm = new tm_zip
            {
                tm_sec = (uint)date.Second,
                tm_min = (uint)date.Minute,
                tm_hour = (uint)date.Hour,
                tm_mday = (uint)date.Day,
                tm_mon = (uint)date.Month - 1,
                tm_year = (uint)date.Year
            };

            return tm;
        }

        /// <summary>
        /// Adds 1 back to the month, and the result has DateTimeKind.Unspecified. Fields outside
        /// DateTime's ranges, such as tm_mday 0, make the constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static DateTime ConvertTo(tm_zip tm)
        {
            return new DateTime((int)tm.tm_year, (int)(tm.tm_mon + 1), (int)tm.tm_mday, (int)tm.tm_hour, (int)tm.tm_min, (int)tm.tm_sec);
        }
    }


}
