/*
 * Creates the writer and the readers for a JSON dump of Exchange recipients. The writer writes the
 * records to filePath and fills four binary lookup maps beside it: name, primary SMTP address, SID
 * and Exchange object id. Each Get*Map reader builds its map storage with the same private helper
 * the writer used for that map, so the reader opens the same index name the writer filled. All
 * paths share one serializer shape, so records written here can be read back by
 * CreateCollectionReader or by any map.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.ADA.ExchangeServer;

namespace Ellavan.O365.MailboxPermissions
{
    public class RecipientStorageFactory
    {
        /// <summary>
        /// Key selectors for the four maps. The "upn" map is keyed by PrimarySmtpAddress, not by a
        /// UPN field.
        /// </summary>
        private static readonly Func<PSRecipient, string> nameMapGetter = x => x.Name;
        private static readonly Func<PSRecipient, string> upnMapGetter = x => x.PrimarySmtpAddress;
        private static readonly Func<PSRecipient, string> sidMapGetter = x => x.Sid;
        private static readonly Func<PSRecipient, Guid> exchIdMapGetter = x => x.ExchangeObjectId;

        /// <summary>
        /// This is the only instance method here. Each map creator is given every written record
        /// and stores its key. Two of the keys are strings and one is a Guid.
        /// </summary>
        public ITransactionalWriter<PSRecipient> CreateWriter(string filePath)
        {
            var nameMapCreator = new MapCreator<string, PSRecipient>(nameMapGetter, CreateNameMapStorage(filePath));
            var upnMapCreator = new MapCreator<string, PSRecipient>(upnMapGetter, CreateUpnMapStorage(filePath));
            var sidMapCreator = new MapCreator<string, PSRecipient>(sidMapGetter, CreateSidMapStorage(filePath));
            var exchIdMapCreator = new MapCreator<Guid, PSRecipient>(exchIdMapGetter, CreateExchMapStorage(filePath));

            // Any map missing from this list is never filled, and its Get*Map reader would find no
            // data written for it.
            var mapCreators = new List<IMapCreator<PSRecipient>> { nameMapCreator, upnMapCreator, sidMapCreator, exchIdMapCreator };

            return new MultiMapedDumpTransactionaWriter<PSRecipient>(filePath, GetSerializer(), mapCreators);
        }

        public static ICollectionReader<PSRecipient> CreateCollectionReader(string filePath)
        {
            return new SerializablePositionalCollectionReader<PSRecipient>(filePath, GetSerializer());
        }

        public static IDataMap<string, PSRecipient> GetNameMap(string filePath)
        {
            return new DumpMapProvider<string, PSRecipient>(filePath, GetSerializer(), CreateNameMapStorage(filePath)).GetDataMap();
        }

        public static IDataMap<string, PSRecipient> GetUpnMap(string filePath)
        {
            return new DumpMapProvider<string, PSRecipient>(filePath, GetSerializer(), CreateUpnMapStorage(filePath)).GetDataMap();
        }

        public static IDataMap<string, PSRecipient> GetSidMap(string filePath)
        {
            return new DumpMapProvider<string, PSRecipient>(filePath, GetSerializer(), CreateSidMapStorage(filePath)).GetDataMap();
        }

        public static IDataMap<Guid, PSRecipient> GetExchIdMap(string filePath)
        {
            return new DumpMapProvider<Guid, PSRecipient>(filePath, GetSerializer(), CreateExchMapStorage(filePath)).GetDataMap();
        }

        /// <summary>
        /// Each key maps to a list of long values rather than a single value. Two recipients that
        /// share a name, say "Sales", both stay under one key instead of one overwriting the other.
        /// </summary>
        private static IObjectStorage<Dictionary<string, List<long>>> CreateNameMapStorage(string filePath)
        {
            return new DefaultBinaryMapStorage<string>(filePath, MapperIndexesRegistry.NameMapIndex);
        }

        private static IObjectStorage<Dictionary<string, List<long>>> CreateUpnMapStorage(string filePath)
        {
            return new DefaultBinaryMapStorage<string>(filePath, MapperIndexesRegistry.UpnMapIndex);
        }

        private static IObjectStorage<Dictionary<string, List<long>>> CreateSidMapStorage(string filePath)
        {
            return new DefaultBinaryMapStorage<string>(filePath, MapperIndexesRegistry.SidMapIndex);
        }

        /// <summary>
        /// Guid-keyed, which matches the ExchangeObjectId selector and the key type of
        /// GetExchIdMap.
        /// </summary>
        private static IObjectStorage<Dictionary<Guid, List<long>>> CreateExchMapStorage(string filePath)
        {
            return new DefaultBinaryMapStorage<Guid>(filePath, MapperIndexesRegistry.ExchIdMapIndex);
        }

        /// <summary>
        /// A new serializer is built on every call. All of them use the same JSON converter, so the
        /// writer and the readers agree on the format.
        /// </summary>
        private static ISerializer<PSRecipient> GetSerializer()
        {
            return new TextSerializer<PSRecipient>(new JsonObjectTextConveter<PSRecipient>());
        }
    }
}
