/*
 * Builds readers and writers for the backward pocket directory held by the repository. Reading
 * wraps every dump file found there in one composite reader, each file decoded with the legacy
 * binary serializer. Writing opens a single new file whose path comes from the current UTC time.
 */
namespace Ellavan.ADA.DirSyncMatcher.Pockets
{
    #region Using

    using System;
    using System.Collections.Generic;
    using Ellavan.ADA.Common;
    using Ellavan.ADA.Common.IO.Serialization;
    using Ellavan.ADA.Common.Repository;
    using Ellavan.Auditing.Services;
    using Ellavan.Common.Services.IO;

    #endregion

    public class BackwardPocketFactory : IPocketFactory
    {
        private readonly Repository repository;

        public BackwardPocketFactory(Repository repository)
        {
            this.repository = repository;
        }

        public IPocketReader<ADChangeElem> CreatePocketReader()
        {
            // MinValue and MaxValue span the whole DateTime range, so no dump in the directory is
            // left out by its time.
            var dumpProvider = DefaultDumpsStorageFactory<ADChangeElem>.GetDumpsFileInfoProvider(repository.BackwardPocketDirectory, DateTime.MinValue, DateTime.MaxValue);
            var list = new List<IPocketReader<ADChangeElem>>();
            DumpFileInfo item;
            using (System.Collections.Generic.IEnumerator<Ellavan.Auditing.Services.DumpFileInfo> enumerator = dumpProvider.GetDumps().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    item = enumerator.Current;
                    // One reader is added per dump file, in the order the provider yields them; an
                    // empty directory gives a composite over an empty list.
                    list.Add(new FilePocketReader<ADChangeElem>(item.FilePath, new LegacyDumpBinarySerializer<ADChangeElem>()));
                }
            }

            return new CompositePocketReader<ADChangeElem>(list);
        }

        public IPocketWriter<ADChangeElem> CreatePocketWriter()
        {
            ITimeFileManager manager = new DumpTimeFileManager(repository.BackwardPocketDirectory);
            // The path is derived from DateTime.UtcNow at the moment of the call, so each call
            // names its file by a new timestamp.
            return new FilePocketWriter<ADChangeElem>(manager.CreateFilePath(DateTime.UtcNow));
        }
    }
}
