/*
 * Sets up storage for MailboxFolder records written as JSON text to a dump at a given path, plus a
 * binary map named "Guids" from each folder's MailboxGuid to a list of long values. The
 * transactional writer fills the dump and the map together. The collection reader and GetGuidMap
 * read them back from the same path with the same serializer.
 */
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd.MsGraph;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.MailboxPermissions
{
    public class MailFolderStorageFactory
    {
        public static ITransactionalWriter<MailboxFolder> CreateTransactionalWriter(string path)
        {
            // Keys on MailboxGuid, so folders of one mailbox share a key; the List<long> value in
            // the map storage holds more than one entry per Guid.
            var mapCreator = new MapCreator<Guid, MailboxFolder>(mailFolder => mailFolder.MailboxGuid, GetGuidMapStorage(path));
            var mapCreators = new List<IMapCreator<MailboxFolder>>() { mapCreator };
            var transactionalWriter = new MultiMapedDumpTransactionaWriter<MailboxFolder>(path, GetSubjectSerializer(), mapCreators);

            return transactionalWriter;
        }

        public static ICollectionReader<MailboxFolder> CreateCollectionReader(string filePath)
        {
            return new SerializablePositionalCollectionReader<MailboxFolder>(filePath, GetSubjectSerializer());
        }

        public static IDataMap<Guid, MailboxFolder> GetGuidMap(string path)
        {
            // The map storage is rebuilt from the same path and "Guids" name the writer used, so
            // this reads the map the writer produced.
            var reader = new DumpMapProvider<Guid, MailboxFolder>(path, GetSubjectSerializer(), GetGuidMapStorage(path));

            return reader.GetDataMap();
        }

        private static IObjectStorage<Dictionary<Guid, List<long>>> GetGuidMapStorage(string path)
        {
            return new DefaultBinaryMapStorage<Guid>(path, "Guids");
        }

        private static ISerializer<MailboxFolder> GetSubjectSerializer()
        {
            return new TextSerializer<MailboxFolder>(new JsonObjectTextConveter<MailboxFolder>());
        }
    }
}
