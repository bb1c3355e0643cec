/*
 * Stores PSGroup records in a dump file at a given path, with two lookup maps: one keyed by Name
 * and one keyed by WindowsEmailAddress. It can also reopen that file for reading. CreateWriter
 * passes the two map creators to the writer. GetNameMap and GetUpnMap each rebuild one map from
 * the same file and the matching map storage, and CreateCollectionReader reads the items back one
 * after another. Every path uses the same JSON text serializer and the same two storage names, so
 * the writer and the readers must agree on both.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.ExchangeServer;
using Ellavan.ADA.ExchangeServer.CommandExecution;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.MailboxPermissions
{
    public class GroupStorageFactory
    {
        private static readonly Func<PSGroup, string> GetName = item => item.Name;
        /// <summary>
        /// The map that GetUpnMap returns is keyed by this value, WindowsEmailAddress, not by any
        /// other address field.
        /// </summary>
        private static readonly Func<PSGroup, string> GetWindowsEmailAddress = item => item.WindowsEmailAddress;

        public ITransactionalWriter<PSGroup> CreateWriter(string filePath)
        {
            var nameCreator = new MapCreator<string, PSGroup>(GetName, GetNameDumpStorage(filePath));
            var upnCreator = new MapCreator<string, PSGroup>(GetWindowsEmailAddress, GetUpnDumpStorage(filePath));
            var creators = new List<IMapCreator<PSGroup>>()
            {
                nameCreator,
                upnCreator
            };

            var writer = new MultiMapedDumpTransactionaWriter<PSGroup>(filePath, GetSerializer(), creators, null);

            return writer;
        }

        public static ICollectionReader<PSGroup> CreateCollectionReader(string filePath)
        {
            return new SerializablePositionalCollectionReader<PSGroup>(filePath, GetSerializer());
        }

        public static IDataMap<string, PSGroup> GetNameMap(string filePath)
        {
            // The map storage passed here must be the one CreateWriter used for names, or the map
            // read back will not match the file.
            var dataMap = new DumpMapProvider<string, PSGroup>(filePath, GetSerializer(), GetNameDumpStorage(filePath)).GetDataMap();
            return dataMap;
        }

        public static IDataMap<string, PSGroup> GetUpnMap(string filePath)
        {
            var dataMap = new DumpMapProvider<string, PSGroup>(filePath, GetSerializer(), GetUpnDumpStorage(filePath)).GetDataMap();
            return dataMap;
        }

        private static IObjectStorage<Dictionary<string, List<long>>> GetNameDumpStorage(string filePath)
        {
            // Each storage keeps a dictionary from key to a list of long values. The second
            // argument must stay identical between the writer and the map readers.
            return new DefaultBinaryMapStorage<string>(filePath, "Folders.Name");
        }

        private static IObjectStorage<Dictionary<string, List<long>>> GetUpnDumpStorage(string filePath)
        {
            return new DefaultBinaryMapStorage<string>(filePath, "Folders.Identity");
        }

        private static ISerializer<PSGroup> GetSerializer()
        {
            return new TextSerializer<PSGroup>(new Common.Services.IO.JsonObjectTextConveter<PSGroup>());
        }
    }
}
