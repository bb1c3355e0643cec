/*
 * Creates writers that store ADChangeElem dumps together with two index maps, one by object Guid
 * and one by object path. It also exposes the serializer and map storages, so readers open dumps
 * with the same names and format.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.IO.Serialization;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.DirSyncMatcher
{
    // ReSharper disable once InconsistentNaming
    public class AdSummaryMapedDumpWriterFactory : ITransactionalWriterFactory<ADChangeElem>
    {
        /// <summary>
        /// Parses strObjectGuid with the Guid string constructor, which throws on a null or
        /// malformed value.
        /// </summary>
        public static readonly Func<ADChangeElem, Guid> ObjectGuidSelector = _ => new Guid(_.strObjectGuid);
        public static readonly Func<ADChangeElem, string> PathSelector = _ => _.strObjectPath;

        public ITransactionalWriter<ADChangeElem> CreateWriter(string filePath)
        {
            var guidMapCreator = new MapCreator<Guid, ADChangeElem>(ObjectGuidSelector, GetGuidMapStorage(filePath));
            var pathMapCreator = new MapCreator<string, ADChangeElem>(PathSelector, GetPathMapStorage(filePath));

            List<IMapCreator<ADChangeElem>> mapCreators = new List<IMapCreator<ADChangeElem>>();
            mapCreators.Add(guidMapCreator);
            mapCreators.Add(pathMapCreator);

            // One writer feeds both map creators, so the dump and both of its indexes are written
            // together.
            return new MultiMapedDumpTransactionaWriter<ADChangeElem>(
                filePath, GetAdSummaryDumpsSerializer(), mapCreators);
        }

        public static DefaultBinaryMapStorage<Guid> GetGuidMapStorage(string filePath)
        {
            // The reader opens maps through this same method, so this name must stay stable for
            // dumps already on disk.
            return new DefaultBinaryMapStorage<Guid>(filePath, "AdSummaryDumpsGuidsMap");
        }

        public static DefaultBinaryMapStorage<string> GetPathMapStorage(string filePath)
        {
            return new DefaultBinaryMapStorage<string>(filePath, "AdSummaryDumpsPathsMap");
        }

        public static ISerializer<ADChangeElem> GetAdSummaryDumpsSerializer()
        {
            return new LegacyDumpBinarySerializer<ADChangeElem>();
        }
    }
}
