/*
 * Opens a zip file for reading and gives access to its entries and their decompressed data. The
 * constructor opens the file twice: a ZipOperationsProxy walks entry headers and reads them all
 * into an array at once, while a StreamProxy does raw positioned reads. Each stream from
 * GetInputStream asks the operations proxy for the data offset of its entry, then pulls compressed
 * bytes through the stream proxy, inflates them and checks the CRC at the end. Both proxies lock
 * each call and the raw reads seek every time, so several entry streams can share the one file
 * handle. Disposing the archive closes both proxies, after which the entry streams' reads fail.
 */
using System;
using Microsoft.Win32.SafeHandles;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Runtime.Versioning;
using System.IO;
using System.Collections.Generic;
using Ellavan.Common.Compression.Zlib.Deflate;
using Ellavan.Common.Compression.Zlib.Checksum;
using Ellavan.Common.Compression.Resources;

namespace Ellavan.Common.Compression
{
    [System.Obsolete("Use class ZipArchiveFile2 for new code. Left for backward compability.", false)]
    public class ZipArchiveFile : IDisposable
    {
        private bool disposed = false;
        private readonly string zipFileName;
        private readonly ZipArchiveEntry[] entries;
        private readonly StreamProxy streamProxy;
        private readonly ZipOperationsProxy zipOperationsProxy;
        
        /// <summary>
        /// If opening or entry reading throws, Dispose closes whatever proxy was already built
        /// before the exception is rethrown.
        /// </summary>
        public ZipArchiveFile(string filename)
        {
            try
            {
                zipFileName = filename;
                streamProxy = new StreamProxy(filename);
                zipOperationsProxy = new ZipOperationsProxy(filename);

                entries = ReadEntries();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Reads headers until the archive stream returns null, which also resets the proxy's entry
        /// index to -1.
        /// </summary>
        ZipArchiveEntry[] ReadEntries()
        {
            var result = new List<ZipArchiveEntry>();

            ZipArchiveEntry entry;
            while ((entry = zipOperationsProxy.GetNextEntry()) != null)
            {
                result.Add(entry);
            }

            return result.ToArray();
        }

        public bool IsDisposed
        {
            get { return disposed; }
        }

        void SetIsDisposed(bool value)
        {
            disposed = value;
        }

        public long EntriesCount
        {
            get
            {
                ThrowIfDisposed();
                return entries.Length;
            }
        }

        public IEnumerable<ZipArchiveEntry> GetEntries()
        {
            this.ThrowIfDisposed();
            return entries;
        }

        public ZipArchiveEntry GetEntry(string name)
        {
            this.ThrowIfDisposed();
            return FindEntry(name);
        }

        public Stream GetInputStream(string entryName)
        {
            this.ThrowIfDisposed();

            var entry = FindEntry(entryName);
            if (entry == null) return null;

            // Array.IndexOf compares references, so it finds the index of the exact entry
            // FindEntry returned.
            return GetInputStreamInternal(entry, Array.IndexOf(entries, entry));
        }

        public Stream GetInputStream(long entryIndex)
        {
            this.ThrowIfDisposed();

            // An index out of range gives null rather than an exception, the same as an unknown
            // name.
            if (entryIndex < 0 || entryIndex > entries.Length - 1)
            {
                return null;
            }

            return GetInputStreamInternal(entries[entryIndex], entryIndex);
        }

        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// Can run more than once, and the null checks allow it to run from a constructor that
        /// failed before both proxies existed.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed) return;

            streamProxy?.Dispose();
            zipOperationsProxy?.Dispose();

            SetIsDisposed(true);
        }
        
        /// <summary>
        /// Ordinal, case-sensitive match; with duplicate names the first entry in archive order
        /// wins.
        /// </summary>
        ZipArchiveEntry FindEntry(string name)
        {
            foreach (var entry in this.entries)
            {
                if (entry.Name == name) return entry;
            }
            return null;
        }

        Stream GetInputStreamInternal(ZipArchiveEntry entry, long entryIndex)
        {
            return new EntryStream(this, entry, entryIndex) ;
        }

        void ThrowIfDisposed()
        {
            if (IsDisposed) throw new ObjectDisposedException(this.GetType().FullName);
        }

        /// <summary>
        /// Forward-only stream that inflates one entry. It keeps its own read position and
        /// remaining compressed length, so it never moves a shared stream pointer.
        /// </summary>
        sealed class EntryStream : Stream
        {
            private bool isDisposed;
            private long baseStreamLength;
            private long basePosition;

            private readonly Crc32 crc;
            private readonly Inflater inflater;
            private readonly ZipArchiveFile file;
            private readonly ZipArchiveEntry entry;

            public EntryStream(ZipArchiveFile file, ZipArchiveEntry entry, long entryIndex)
                : this()
            {
                this.entry = entry;
                this.file = file;
                // basePosition is where the entry's compressed data starts, and baseStreamLength
                // counts the compressed bytes still unread.
                this.basePosition = file.zipOperationsProxy.SeekEntryStart(entryIndex);
                this.baseStreamLength = file.entries[entryIndex].CompressedSize;
            }

            EntryStream()
            {
                crc = new Crc32();
                // Zip entries hold raw deflate data with no zlib header or trailer.
                inflater = new Inflater(DeflateMode.RAW_DEFLATE);
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }

            /// <summary>
            /// The CRC check only fires once the inflater has finished. A mismatch throws after the
            /// last bytes are already in the caller's buffer.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                var read = DecompressBytes(buffer, offset, count);
                VerifyCheckSum();
                return read;
            }

            int DecompressBytes(byte[] buffer, int offset, int count)
            {
                ThrowIfDisposed();

                var start = offset;
                var total = 0;
                // Stops when the caller's buffer is full or the deflate stream reports its end.
                while (count > 0 && !inflater.IsFinished)
                {
                    var noInput = false;
                    if (inflater.IsNeedingInput)
                    {
                        // Compressed input is fed in chunks of at most 0x4000 (16384) bytes.
                        var input = new byte[0x4000];
                        var inputLen = ReadBytesFromBaseStream(input);
                        // A zero-length read means the entry's compressed bytes are used up.
                        noInput = inputLen == 0;

                        inflater.SetInput(input, 0, inputLen);
                    }

                    // With no input left, inflate may still hand out output it holds back; only a
                    // call that gives nothing more ends the loop.
                    var chunkLength = inflater.Inflate(buffer, offset, count);
                    if (chunkLength == 0 && noInput) break;
                    offset += chunkLength;
                    count -= chunkLength;

                    total += chunkLength;
                }

                // Only the bytes written in this call are added, so the CRC accumulates across all
                // Read calls.
                crc.Update(buffer, start, total);

                return total;
            }

            int ReadBytesFromBaseStream(byte[] buffer)
            {
                // Clamps the read to what is left of this entry. For example, with 5000 bytes left
                // and a 16384-byte buffer, 5000 are read. The int cast fits because the value is
                // at most buffer.Length.
                var bufferLength = Math.Min(baseStreamLength, buffer.Length);
                var read = file.streamProxy.Read(buffer, 0, (int)bufferLength, basePosition);
                baseStreamLength -= read;
                basePosition += read;

                return read;
            }

            /// <summary>
            /// Can run more than once. The inflater is released the first time only.
            /// </summary>
            public override void Close()
            {
                if (isDisposed) return;

                inflater.Dispose();
                base.Close();

                isDisposed = true;
            }

            void ThrowIfDisposed()
            {
                if (isDisposed) throw new ObjectDisposedException(this.GetType().FullName);
            }

            void VerifyCheckSum()
            {
                if (inflater.IsFinished && crc.Value != entry.Crc)
                {
                    throw new InvalidDataException(string.Format(CompressionResource.InvalidChecksum, entry.Name, file.zipFileName));
                }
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
        }

        /// <summary>
        /// Does positioned reads on one FileStream. The lock keeps each seek and its read together,
        /// so another caller cannot move the position in between.
        /// </summary>
        sealed class StreamProxy : IDisposable
        {
            private bool disposed;
            private readonly object locker;
            private readonly FileStream baseStream;

            public StreamProxy(string fileName)
            {
                baseStream = File.OpenRead(fileName);
                locker = new object();
            }

            public int Read(byte[] buffer, int offset, int count, long position)
            {
                lock (locker)
                {
                    ThrowIfDisposed();
                    return ReadInternal(buffer, offset, count, position);
                }
            }

            public void Dispose()
            {
                lock (locker)
                {
                    DisposeInternal();
                }
            }

            int ReadInternal(byte[] buffer, int offset, int count, long position)
            {
                // Seeking on every call lets different entry streams read at their own offsets.
                baseStream.Seek(position, SeekOrigin.Begin);
                return baseStream.Read(buffer, offset, count);
            }

            private void DisposeInternal()
            {
                if (disposed) return;

                baseStream.Dispose();

                disposed = true;
            }

            void ThrowIfDisposed()
            {
                if (disposed) throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        /// <summary>
        /// Wraps the header-walking archive stream and counts which entry it last returned: -1
        /// before the first entry and again after a null.
        /// </summary>
        sealed class ZipOperationsProxy : IDisposable
        {
            private int currentEntryIndex;
            private bool disposed;
            private readonly ZipArchiveStream archiveStream;
            private readonly object locker = new object();

            public ZipOperationsProxy(string fileName)
            {
                currentEntryIndex = -1;
                archiveStream = new ZipArchiveStream(fileName, CompressionMode.Decompress, true);
            }

            public ZipArchiveEntry GetNextEntry()
            {
                lock (locker)
                {
                    ThrowIfDisposed();
                    return GetNextEntryInternal();
                }
            }

            public long SeekEntryStart(long entryIndex)
            {
                lock (locker)
                {
                    ThrowIfDisposed();
                    return SeekEntryStartInternal(entryIndex);
                }
            }

            public void Dispose()
            {
                lock (locker)
                {
                    DisposeInternal();
                }
            }

            /// <summary>
            /// Steps forward one header at a time until the count matches. Each step raises the
            /// index by one and a null resets it to -1. The archive stream's position after that
            /// entry's header is read is what EntryStream takes as the start of its compressed
            /// data.
            /// </summary>
            long SeekEntryStartInternal(long entryIndex)
            {
                while (currentEntryIndex != entryIndex)
                {
                    var _ = GetNextEntryInternal();
                }

                return archiveStream.GetPosition();
            }

            ZipArchiveEntry GetNextEntryInternal()
            {
                var entry = archiveStream.GetNextEntry();
                // A null means the end of the entries, so the count goes back to -1.
                currentEntryIndex = entry == null ? -1 : currentEntryIndex + 1;

                return entry;
            }

            void DisposeInternal()
            {
                if (disposed) return;

                archiveStream.Dispose();

                disposed = true;
            }

            void ThrowIfDisposed()
            {
                if (this.disposed) throw new ObjectDisposedException(this.GetType().FullName);
            }
        }   
    }
}
