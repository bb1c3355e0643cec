/*
 * Writes a ZIP archive entry by entry through an injected native compressor. It keeps the archive
 * handle and the current entry in state inherited from ZipStreamBase. The constructor opens the
 * archive in the given append mode. Each PutNextEntry closes any entry still open and starts a new
 * one, and Write compresses bytes into whichever entry is open. Dispose closes the open entry and
 * then the archive. Names and comments are converted with ZipBytesConvertor.ConvertToUtf8, and
 * every entry is opened with the UTF-8 flag set.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Compression.Resources;
using Ellavan.Common.Compression.Zlib.MiniZip.Core.Interop.Compressor;

namespace Ellavan.Common.Compression
{
    internal class ZipOutputWriter : ZipStreamBase, IZipOutputWriter, IDisposable
    {
        private readonly AppendMode _appendMode;
        private readonly IZipNativeCompressor _zipNativeCompressor;

        public ZipOutputWriter(string path, AppendMode appendMode, IZipNativeCompressor zipNativeCompressor) : base(path)
        {
            _zipNativeCompressor = zipNativeCompressor;
            _appendMode = appendMode;
            // This runs after both fields are set because OpenZip reads them; an open failure
            // surfaces from the constructor.
            Open(path);
        }

        public void PutNextEntry(ZipArchiveEntry entry)
        {
            AddEntry(entry);
        }

        public void Write(byte[] data, int offset, int count)
        {
            WriteData(data, offset, count);
        }

        public void Dispose()
        {
            // Failures from closing the entry and closing the archive are thrown together as one
            // AggregateException.
            CloseZip();
        }

        private void Open(string zipFile)
        {
            OpenZip(zipFile);
        }

        private void AddEntry(ZipArchiveEntry nextZipArchiveEntry)
        {
            ZipStreamErrorHelper.CheckHandle(ZipFileHandle);
            // The previous entry is finished first, so only one entry is open at a time.
            CloseCurrentOutputStream();
            int nativeFileErrorCode;
            var writeFileToZipResult = AddNewFileToZip(nextZipArchiveEntry, out nativeFileErrorCode);
            ZipStreamErrorHelper.CheckAddFileToZipResult(writeFileToZipResult, nativeFileErrorCode);
            // The entry is recorded only after the native open succeeds, so a failed PutNextEntry
            // leaves no current entry for Dispose to close.
            CurrentZipArchiveEntry = nextZipArchiveEntry;
        }

        private void WriteData(byte[] data, int offset, int count)
        {
            ZipStreamErrorHelper.CheckArguments(data, offset, count);
            ZipStreamErrorHelper.CheckHandle(ZipFileHandle);
            int writeContentResult;
            // The wrapper's indexer gives the native write the address of data[offset], and count
            // bytes from there are compressed into the current entry.
            using (var safeHandleBuffer = new SafeHandleBuffer(data))
            {
                int nativeFileErrorCode;
                writeContentResult = _zipNativeCompressor.WriteInFileInZip(ZipFileHandle, safeHandleBuffer[offset], (uint)count, out nativeFileErrorCode);
                ZipStreamErrorHelper.CheckWriteZipResult(writeContentResult, nativeFileErrorCode);
            }
        }

        private int AddNewFileToZip(ZipArchiveEntry zipArchiveEntry, out int nativeFileErrorCode)
        {
            zip_fileinfo zipFileInfo;
            byte[] entryName;
            byte[] extra;
            uint extraLength;
            byte[] comment;
            zipFileInfo = new zip_fileinfo();
            zipFileInfo.tmz_date = ZipDateConvertor.ConvertTo(zipArchiveEntry.ModifiedTime);
            // The attribute value goes through int to uint, so a negative int keeps its bit
            // pattern, e.g. -1 becomes 0xFFFFFFFF.
            zipFileInfo.external_fa = (uint)(int)zipArchiveEntry.GetExternalFileAttributes();
            extra = null;
            extraLength = 0;
            // Without an extra field, null is passed with length 0.
            if (zipArchiveEntry.ExtraField != null)
            {
                extra = zipArchiveEntry.ExtraField;
                extraLength = (uint)zipArchiveEntry.ExtraField.Length;
            }
            entryName = ZipBytesConvertor.ConvertToUtf8(ZipArchiveEntry.CleanEntryName(zipArchiveEntry.Name));
            comment = ZipBytesConvertor.ConvertToUtf8(zipArchiveEntry.Comment);
            // In zlib a negative windowBits selects raw deflate, here with a 2^15-byte window;
            // memLevel 8 and strategy 0 are passed alongside it.
            const int unsupportedWindowBits = -15;
            const int defaultMemLevel = 8;
            const int notUsedParameter = 0;
            // Bit 11 marks the name and comment as UTF-8, which matches how they are encoded above
            // and how ZipInputReader decodes entries that have this bit set.
            const uint flagUnicode = 2048;
            // No global extra field, password, CRC or version-made-by value is supplied, and raw
            // is 0.
            var addNewFileToZipResult = _zipNativeCompressor.OpenFileInZip(ZipFileHandle, entryName, ref zipFileInfo, extra, extraLength, null, 0, comment, (int)zipArchiveEntry.GetCompressionMethod(), (int)zipArchiveEntry.Level, notUsedParameter, unsupportedWindowBits, defaultMemLevel, notUsedParameter, null, 0, 0, flagUnicode, out nativeFileErrorCode);
            return addNewFileToZipResult;
        }

        private void OpenZip(string archivePath)
        {
            int openZipResult;
            ZipFileHandle = _zipNativeCompressor.OpenZip(archivePath, _appendMode, out openZipResult);
            ZipStreamErrorHelper.CheckOpenFileHandle(ZipFileHandle, openZipResult);
        }

        private void CloseZip()
        {
            List<Exception> exceptionList = new List<Exception>();
            try
            {
                // Closing the archive is attempted even if closing the entry throws, so the
                // archive handle is still released.
                this.CloseCurrentOutputStream();
            }
            catch (Exception ex)
            {
                exceptionList.Add(ex);
            }
            try
            {
                CloseZipArchive();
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

        private void CloseZipArchive()
        {
            // A handle that is invalid or already closed makes no native call.
            if (ZipFileHandle.IsInvalid || ZipFileHandle.IsClosed)
            {
                return;
            }
            int closeZipResult;
            int nativeFileErrorCode;
            closeZipResult = _zipNativeCompressor.CloseZip(ZipFileHandle, out nativeFileErrorCode);
            ZipStreamErrorHelper.CheckCloseZipResult(closeZipResult, nativeFileErrorCode);
        }

        private void CloseCurrentOutputStream()
        {
            if (CurrentZipArchiveEntry == null)
            {
                return;
            }
            int closeEntryResult;
            int nativeFileErrorCode;
            closeEntryResult = _zipNativeCompressor.CloseFileInZip(ZipFileHandle, out nativeFileErrorCode);
            // The entry is cleared only once the close succeeds; if the check throws, it stays
            // current.
            ZipStreamErrorHelper.CheckCloseEntryResult(closeEntryResult, nativeFileErrorCode);
            CurrentZipArchiveEntry = null;
        }
    }
}
