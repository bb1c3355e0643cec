/*
 * Keeps the paths and domain name for one snapshot file and hands out its extracted file as a
 * stream. The stream is created on first access and cached until Dispose. A temp file name is made
 * once in the constructor, and the nested creator returns that same name for every id.
 */
using System;
using System.IO;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    public partial class SnapshotFileProvider : IDisposable
    {
        private FileStream fileStream = null;
        private readonly SnapshotFileProvider.TempFileNameCreator tempFileNameCreator = null;
        private readonly string snapshotFilePath;
        private readonly string domainName;
        private readonly string tempFilePath;

        public SnapshotFileProvider(string filePath, string tempFilePath, string domainName)
        {
            this.snapshotFilePath = filePath;
            this.domainName = domainName;
            this.tempFilePath = tempFilePath;
            tempFileNameCreator = new SnapshotFileProvider.TempFileNameCreator(tempFilePath);
        }
        public string SnapshotFilePath
        {
            get { return snapshotFilePath; }
        }

        public string DomainName
        {
            get { return domainName; }
        }

        public string TempFilePath
        {
            get { return tempFilePath; }
        }

        public FileStream ExtractedFileStream
        {
            // Dispose leaves the field set, so after Dispose this getter returns the same disposed
            // stream rather than extracting again.
            get { return fileStream ?? (fileStream = ExtractFileStream()); }
        }

        public void Dispose()
        {
            // Does nothing when the stream was never requested.
            fileStream?.Dispose();
        }

        private sealed class TempFileNameCreator : ITempFileNameCreator
        {
            private readonly string extractedFile;

            public TempFileNameCreator(string path)
            {
                extractedFile = FileHelper.CreateTempFileName(path);
            }

            private string ExtractedFile
            {
                get { return extractedFile; }
            }

            public string GetTempFileName(string id)
            {
                return ExtractedFile;
            }
        }
    }
}
