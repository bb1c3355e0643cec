/*
 * Reads a ZIP archive one entry at a time through an injected native decompressor. It keeps the
 * archive handle and the current entry in state inherited from ZipStreamBase. The constructor
 * opens the archive at once. GetNextEntry then positions on an entry, opens it and returns its
 * metadata, and Read decompresses bytes from whichever entry is open. Moving to another entry
 * closes the previous one first. Disposal or finalization closes any open entry before the archive
 * handle and collects the failures from both steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Ellavan.Common.Compression.Resources;
using Ellavan.Common.Compression.Zlib.MiniZip;
using Ellavan.Common.Compression.Zlib.MiniZip.Core.Interop.Decompressor;

namespace Ellavan.Common.Compression
{
    internal class ZipInputReader : ZipStreamBase, IZipInputReader, IDisposable
    {
        /// <summary>
        /// Every native call on ZipFileHandle goes through this object.
        /// </summary>
        private readonly IZipNativeDecompressor _zipNativeDecompressor;

        public ZipInputReader(string path, IZipNativeDecompressor zipNativeDecompressor) : base(path)
        {
            _zipNativeDecompressor = zipNativeDecompressor;
            // This runs after the field is assigned because OpenZip calls through
            // _zipNativeDecompressor; a failed open is reported by
            // ZipStreamErrorHelper.CheckOpenFileHandle from inside the constructor.
            Open(path);
        }

        /// <summary>
        /// True only while no entry is current, that is before the first GetNextEntry and after an
        /// entry has been closed.
        /// </summary>
        public bool Available => CurrentZipArchiveEntry == null;

        /// <summary>
        /// With ZipNativeDecompressor32 this throws NotSupportedException; the 64-bit decompressor
        /// returns the position of the current entry's compressed stream.
        /// </summary>
        public long GetPosition()
        {
            return GetCurrentFilePosition();
        }

        public ZipArchiveEntry GetNextEntry()
        {
            return MoveNextEntry();
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return ReadContent(buffer, offset, count);
        }

        public void Dispose()
        {
            // If this throws, SuppressFinalize is skipped, so the finalizer will attempt the
            // release again.
            ReleaseUnmanagedResources();
            GC.SuppressFinalize(this);
        }

        ~ZipInputReader()
        {
            // Exceptions are written to the trace log instead of being rethrown, because an
            // exception escaping a finalizer terminates the process.
            try
            {
                ReleaseUnmanagedResources();
            }
            catch (Exception ex)
            {
                var traceMessage = string.Format(CompressionResource.ExceptionHasBeenSuppressed, ex);
                Trace.TraceError(traceMessage);
                return;
            }
        }

        private void Open(string zipFile)
        {
            OpenZip(zipFile);
        }

        private long GetCurrentFilePosition()
        {
            ZipStreamErrorHelper.CheckHandle(ZipFileHandle);
            return _zipNativeDecompressor.GetCurrentFilePosition(ZipFileHandle);
        }

        private ZipArchiveEntry MoveNextEntry()
        {
            ZipStreamErrorHelper.CheckHandle(ZipFileHandle);
            int readFileResult;
            int nativeFileErrorCode;
            // With no current entry, whether on the first call or after the end was reached, the
            // reader starts over at the archive's first file.
            if (CurrentZipArchiveEntry == null)
            {
                readFileResult = _zipNativeDecompressor.GoToFirstFileInZip(ZipFileHandle, out nativeFileErrorCode);
                ZipStreamErrorHelper.CheckReadFileFromZipResult(readFileResult, nativeFileErrorCode);
                CurrentZipArchiveEntry = GetCurrentFile();
                return CurrentZipArchiveEntry;
            }
            // The open entry is closed before the native cursor moves, which also clears
            // CurrentZipArchiveEntry.
            CloseCurrentFile();
            readFileResult = _zipNativeDecompressor.GoToNextFileInZip(ZipFileHandle, out nativeFileErrorCode);
            // When the native call returns -100, null is returned, because CloseCurrentFile above
            // already cleared CurrentZipArchiveEntry and the second CloseCurrentFile returns at
            // once; a later call starts again from the first file.
            if (readFileResult == -100)
            {
                CloseCurrentFile();
                return CurrentZipArchiveEntry;
            }
            ZipStreamErrorHelper.CheckReadFileFromZipResult(readFileResult, nativeFileErrorCode);
            CurrentZipArchiveEntry = GetCurrentFile();
            return CurrentZipArchiveEntry;
        }

        /// <summary>
        /// Opens the entry under the native cursor for reading and builds a ZipArchiveEntry from
        /// its header; the entry stays open so that Read can decompress it.
        /// </summary>
        private ZipArchiveEntry GetCurrentFile()
        {
            unz_file_info64_s unzFileInfo64S;
            int getZipResult;
            byte[] extra;
            byte[] nameBuffer;
            byte[] comment;
            int nativeFileErrorCode;
            getZipResult = _zipNativeDecompressor.OpenCurrentFileInZip(ZipFileHandle, out nativeFileErrorCode);
            ZipStreamErrorHelper.CheckReadFileFromZipResult(getZipResult, nativeFileErrorCode);
            // This first query passes null buffers with zero sizes only to learn the lengths of
            // the name, extra field and comment.
            getZipResult = _zipNativeDecompressor.GetCurrentFileInZipInfo(ZipFileHandle, out unzFileInfo64S, null, 0, null, 0, null, 0, out nativeFileErrorCode);
            ZipStreamErrorHelper.CheckReadFileFromZipResult(getZipResult, nativeFileErrorCode);
            extra = new byte[unzFileInfo64S.size_file_extra];
            nameBuffer = new byte[unzFileInfo64S.size_filename];
            comment = new byte[unzFileInfo64S.size_file_comment];
            // The second query fills arrays sized exactly to those lengths, e.g. a 9-byte name
            // gets a 9-byte buffer, so the decoded name carries no trailing padding.
            getZipResult = _zipNativeDecompressor.GetCurrentFileInZipInfo(ZipFileHandle, out unzFileInfo64S, nameBuffer, (uint)nameBuffer.Length, extra, (uint)extra.Length, comment, (uint)comment.Length, out nativeFileErrorCode);
            ZipStreamErrorHelper.CheckReadFileFromZipResult(getZipResult, nativeFileErrorCode);

            Encoding zipEncoding;
            // Bit 11 of the entry flag selects UTF-8 for name and comment; otherwise both are
            // decoded with the OEM code page of the calling thread's culture.
            if (IsUnicodeEncoding(unzFileInfo64S.flag))
            {
                zipEncoding = Encoding.UTF8;
            }
            else
            {
                zipEncoding = Encoding.GetEncoding(Thread.CurrentThread.CurrentCulture.TextInfo.OEMCodePage);
            }
            string name = zipEncoding.GetString(nameBuffer);
            string entryComment = zipEncoding.GetString(comment);
            uint crc = unzFileInfo64S.crc;
            long compressedSize = (long)unzFileInfo64S.compressed_size;
            long unCompressedSize = (long)unzFileInfo64S.uncompressed_size;
            DateTime modifiedTime = ZipDateConvertor.ConvertTo(unzFileInfo64S.tmu_date);
            // The external attribute value is cast directly to FileAttributes, so an entry counts
            // as a directory only when the Directory bit is set in it.
            FileAttributes fileAttributes = (FileAttributes)unzFileInfo64S.external_fa;
            bool isDirectory = (fileAttributes & FileAttributes.Directory) != 0;
            var item = new ZipArchiveEntry(name, isDirectory)
            {
                Comment = entryComment,
                ModifiedTime = modifiedTime,
                ExtraField = extra,
                FileAttributes = fileAttributes,
                Crc = crc,
                CompressedSize = compressedSize,
                UnCompressedSize = unCompressedSize
            };
            return item;
        }

        private bool IsUnicodeEncoding(uint flags)
        {
            const int utf8Flags = 2048;
            var cleanedFlag = flags;
            // 2048 is bit 11; e.g. flags 0x0808 masks to 0x0800, so the entry is UTF-8, while
            // 0x0008 masks to 0 and is not.
            bool isUTF8 = ((utf8Flags & cleanedFlag) == utf8Flags);
            return isUTF8;
        }

        private int ReadContent(byte[] buffer, int offset, int count)
        {
            ZipStreamErrorHelper.CheckArguments(buffer, offset, count);
            ZipStreamErrorHelper.CheckHandle(ZipFileHandle);
            int readContentResult;
            // The wrapper's indexer gives the native read the address of buffer[offset], and the
            // wrapper is disposed as soon as the call returns.
            using (var safeHandleBuffer = new SafeHandleBuffer(buffer))
            {
                int nativeFileErrorCode;
                // count is passed as the maximum to read; once CheckReadZipResult accepts the
                // native result, that result is returned as the number of bytes obtained.
                readContentResult = _zipNativeDecompressor.ReadCurrentFile(ZipFileHandle, safeHandleBuffer[offset], (uint)count, out nativeFileErrorCode);

                ZipStreamErrorHelper.CheckReadZipResult(readContentResult, nativeFileErrorCode);
            }
            return readContentResult;
        }

        private void ReleaseUnmanagedResources()
        {
            // Both close steps are attempted even if the first throws, so the archive handle is
            // still released when closing the entry fails; all failures are then thrown together
            // as one AggregateException.
            List<Exception> exceptionList = new List<Exception>();
            try
            {
                this.CloseCurrentFile();
            }
            catch (Exception ex)
            {
                exceptionList.Add(ex);
            }
            try
            {
                CloseZip();
            }
            catch (Exception ex)
            {
                exceptionList.Add(ex);
            }
            if (exceptionList.Count > 0)
            {
                var aggregateException = new AggregateException(exceptionList);
                throw aggregateException;
            }
        }

        private void OpenZip(string archivePath)
        {
            int openFileHandleResult;
            ZipFileHandle = _zipNativeDecompressor.OpenZip(archivePath, out openFileHandleResult);
            ZipStreamErrorHelper.CheckOpenFileHandle(ZipFileHandle, openFileHandleResult);
        }

        private void CloseCurrentFile()
        {
            // With nothing open no native close is made, so calling this again after a close does
            // nothing.
            if (CurrentZipArchiveEntry == null)
            {
                return;
            }
            int closeFileResult;
            closeFileResult = _zipNativeDecompressor.CloseCurrentFileInZip(ZipFileHandle);
            // CurrentZipArchiveEntry is cleared only after the close succeeds; if
            // CheckCloseFileResult throws, the entry stays current.
            ZipStreamErrorHelper.CheckCloseFileResult(closeFileResult);
            CurrentZipArchiveEntry = null;
        }

        private void CloseZip()
        {
            // A handle that is invalid or already closed makes no native call.
            if (ZipFileHandle.IsClosed || ZipFileHandle.IsInvalid)
            {
                return;
            }
            int closeZipResult;
            int nativeFileErrorCode;
            closeZipResult = _zipNativeDecompressor.CloseZip(ZipFileHandle, out nativeFileErrorCode);
            ZipStreamErrorHelper.CheckCloseZipResult(closeZipResult, nativeFileErrorCode);
        }
    }
}
