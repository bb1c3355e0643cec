/*
 * Builds file-based pocket readers, writers and synchronous accessors that all work in the
 * unsynced-changes area under the repository's real-time directory. Each writer targets a new dump
 * file whose path is derived from the current UTC time. Readers combine every dump file found
 * there into one composite reader. The synchronous accessor is keyed on the same directory, so its
 * mutex covers the files these readers and writers use.
 */
namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ellavan.ADA.Common.Repository;
    using Ellavan.ADA.DirSyncMatcher.Pockets;
    using Ellavan.Auditing.Services;

    internal class UnsyncAdChangesPocketFactory : IPocketFactory, ISynchronousPocketFactory<Ellavan.ADA.Common.ADChangeElem>
    {
        static readonly string UnsyncedChangesArea = @"\unsynctargetdata";

        private readonly Common.Repository.Repository repository;

        public UnsyncAdChangesPocketFactory(Common.Repository.Repository repository)
        {
            this.repository = repository;
        }

        private Common.Repository.Repository Repository
        {
            get
            {
                return this.repository;
            }
        }

        public IPocketWriter<Common.ADChangeElem> CreatePocketWriter()
        {
            // Every call builds a fresh file path from DateTime.UtcNow, so each writer appends to
            // its own dump file.
            return new FilePocketWriter<Common.ADChangeElem>(new DumpTimeFileManager(this.GetDataDirectory()).CreateFilePath(DateTime.UtcNow));
        }

        public IPocketReader<Common.ADChangeElem> CreatePocketReader()
        {
            // The MinValue to MaxValue range includes every dump in the directory whatever its
            // time.
            IDumpsFileInfoProvider storage = DefaultDumpsStorageFactory<Common.ADChangeElem>.GetDumpsFileInfoProvider(this.GetDataDirectory(), DateTime.MinValue, DateTime.MaxValue);
            IEnumerable<DumpFileInfo> dumpsFileInforamtion = storage.GetDumps();

            return this.CreatePocketReader(dumpsFileInforamtion.Select(f => f.FilePath));
        }

        /// <summary>
        /// Creates one FilePocketReader per name, in the order given. An empty sequence gives a
        /// composite reader with no inner readers.
        /// </summary>
        public IPocketReader<Common.ADChangeElem> CreatePocketReader(IEnumerable<string> fileNames)
        {
            string fileName;
            List<IPocketReader<Common.ADChangeElem>> pocketReaders = new List<IPocketReader<Common.ADChangeElem>>();
            foreach (var fileName1 in fileNames)
            {
                fileName = fileName1;
                pocketReaders.Add((new FilePocketReader<Common.ADChangeElem>(fileName)));
            }

            return new CompositePocketReader<Common.ADChangeElem>(pocketReaders);
        }

        public ISynchronousPocketAccessor<Common.ADChangeElem> GetSynchronousPocketAccessor()
        {
            return this.GetSynchronousPocketAccessor(this);
        }

        /// <summary>
        /// Lets a caller supply another factory for the reader and writer, while the mutex name
        /// still comes from this factory's data directory.
        /// </summary>
        public ISynchronousPocketAccessor<Common.ADChangeElem> GetSynchronousPocketAccessor(IPocketFactory pocketFactory)
        {
            return new SynchronousPocketAccessor(this.GetDataDirectory(), pocketFactory);
        }

        private string GetDataDirectory()
        {
            return CommonDirectoryMethods.GetDirectoryName(this.Repository.RealTimeDirectory, UnsyncedChangesArea);
        }
    }
}
