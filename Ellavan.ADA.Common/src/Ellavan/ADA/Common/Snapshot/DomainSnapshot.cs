/*
 * Loads a domain snapshot file into a SnapshotStorageHolder and a DomainInfo. The file is given
 * either as a path, opened through CompressedFile on first use of Stream, or as a FileStream
 * supplied by the caller. The first read of Storage or DomainInfo scans the whole file once. Each
 * recognised line is appended with its offset to the SnapshotStorageCreator and fed to a
 * DomainInfoBuilder, and the holder is then created over the same reader. Dispose releases the
 * holder and the reader, and closes the stream only if this class opened it.
 */
using AuditDataModel = Ellavan.ADA.Common.AuditDataModel;
using Ellavan.ADA.Common.IO;
using Ellavan.Common.Services.IO;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Ellavan.ADA.Common.Snapshot
{
    public class DomainSnapshot : IDisposable
    {
        private SnapshotStorageHolder storageHolder;
        private DomainInfo domainInfo;
        private FileStream stream;
        /// <summary>
        /// Set only when OpenStream opened the file itself; a stream passed to the constructor is
        /// left for its owner to close.
        /// </summary>
        private bool shouldClose;
        private PositionableStreamReader reader;
        private readonly SnapshotStorageCreator creator;
        private readonly string Domain;
        private readonly string StreamName;
        public DomainSnapshot(string path, string domain, SnapshotStorageCreator creator)
        {
            StreamName = path;
            Domain = domain;
            this.creator = creator;
        }

        /// <summary>With the default storage creator (GUID, type, primary-group and SID maps).</summary>
        public DomainSnapshot(FileStream stream, string domain)
            : this(stream, domain, SnapshotStorageHolderCreatorFactory.GetDefaultCreator())
        {
        }

        public DomainSnapshot(FileStream stream, string domain, SnapshotStorageCreator creator)
        {
            StreamName = stream.Name;
            Domain = domain;
            this.creator = creator;
            this.stream = stream;
        }

        public string Name
        {
            get { return StreamName; }
        }

        public SnapshotStorageHolder CreateHolder()
        {
            // Opens a separate read-only FileStream on the same file, shared for reading and
            // deletion, so the new holder does not use this instance's stream. The caller owns the
            // holder and must dispose it. In path mode, reading Stream.Name opens the file first.
            return this.creator.CreateStorageHolder(new PositionableStreamReader(new FileStream(Stream.Name, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete), Encoding.UTF8, true), Domain, true);
        }

        public SnapshotStorageHolder Storage 
        {
            get
            {
                if (storageHolder == null)
                {
                    LoadStorage();
                }
                return storageHolder;     
            }
        }

        public DomainInfo DomainInfo 
        {
            get
            {
                // Both lazy properties call LoadStorage, which sets both fields. Whichever
                // property is read first loads everything, and the other then reuses the result.
                if (domainInfo == null)
                {
                    LoadStorage();
                }
                return domainInfo;
            }
        }

        private void LoadStorage()
        {
            Trace.TraceInformation(TracePrefixes.SNAPSHOT_LOAD_PREFIX + " Reading AD snapshot " + Name);
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            LoadData();
            stopwatch.Stop();
            Trace.TraceInformation(TracePrefixes.SNAPSHOT_LOAD_PREFIX + " Domain snapshot loaded {0} ms = {1} minutes", stopwatch.ElapsedMilliseconds, stopwatch.Elapsed.TotalMinutes);
        }

        private void LoadData()
        {
            reader = new PositionableStreamReader(Stream, Encoding.UTF8, false);

            var domainInfoBuilder = new DomainInfoBuilder(Domain);
            int i = 0;
            while (!reader.EndOfStream)
            {
                // The offset is taken before ReadLine so it points at the start of the line just
                // read.
                var currentPosition = reader.Position;
                var entityString = reader.ReadLine();

                var rootDirectoryEntity = SnapshotMapDataFactory.Create(entityString, currentPosition);
                // Lines for which SnapshotMapDataFactory.Create returns null are skipped and not
                // counted.
                if (rootDirectoryEntity != null)
                {
                    creator.Append(entityString, currentPosition);
                    domainInfoBuilder.ApplyObjectAttributes(entityString);
                    i++;
                }
            }
            Trace.TraceInformation(TracePrefixes.SNAPSHOT_LOAD_PREFIX + " Loaded {0} objects from snapshot.", i);

            // The reader stays open and is handed to the holder instead of being disposed here;
            // Dispose closes it later. FullyQualifiedDomainName is then overwritten with the
            // domain passed to the constructor.
            this.storageHolder = this.creator.CreateStorageHolder(reader, Domain, false);
            this.domainInfo = domainInfoBuilder.GetDomainInfo();
            this.domainInfo.FullyQualifiedDomainName = Domain;
        }

        public FileStream Stream
        {
            get
            {
                if (this.stream == null)
                {
                    this.stream = OpenStream(Name);
                }
                return this.stream;
            }
        }

        private FileStream OpenStream(string text)
        {
            var compressedFile = new CompressedFile(text);
            FileStream usingFile = compressedFile.BeginUsingStream();
            this.shouldClose = true;
            return usingFile;
        }

        public void Dispose()
        {
            if (this.shouldClose && this.stream != null) this.stream.Dispose();
            if (this.storageHolder != null) this.storageHolder.Dispose();
            if (reader != null) reader.Dispose();
        }
    }
}
