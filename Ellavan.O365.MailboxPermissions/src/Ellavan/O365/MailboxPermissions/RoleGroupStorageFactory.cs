/*
 * Creates storage for Exchange role groups, which are serialized as JSON. The writer dumps the
 * groups to filePath and builds two binary maps, one by name and one by Exchange object id. The
 * static readers open those same maps, or read the whole collection in sequence. The map index
 * names come from the same registry the recipient factory uses, so only filePath keeps the two
 * kinds of dump apart.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.ADA.ExchangeServer;

namespace Ellavan.O365.MailboxPermissions
{
    public class RoleGroupStorageFactory
    {
        /// <summary>
        /// Only name and Exchange id maps are built. GetNameMap and GetExchangeIdMap are the only
        /// lookups that can return written data.
        /// </summary>
        public ITransactionalWriter<PSRoleGroup> CreateWriter(string filePath)
        {
            var nameMapCreator = new MapCreator<string, PSRoleGroup>(x => x.Name, new DefaultBinaryMapStorage<string>(filePath, MapperIndexesRegistry.NameMapIndex));
            var exIdMapCreator = new MapCreator<Guid, PSRoleGroup>(x => x.ExchangeObjectId, new DefaultBinaryMapStorage<Guid>(filePath, MapperIndexesRegistry.ExchIdMapIndex));

            var mapCreators = new List<IMapCreator<PSRoleGroup>> { nameMapCreator, exIdMapCreator };

            return new MultiMapedDumpTransactionaWriter<PSRoleGroup>(filePath, GetSerializer(), mapCreators);
        }

        public static ICollectionReader<PSRoleGroup> CreateCollectionReader(string filePath)
        {
            return new SerializablePositionalCollectionReader<PSRoleGroup>(filePath, GetSerializer());
        }

        public static IDataMap<Guid, PSRoleGroup> GetExchangeIdMap(string filePath)
        {
            return GetMap<Guid>(filePath, MapperIndexesRegistry.ExchIdMapIndex);
        }

        public static IDataMap<string, PSRoleGroup> GetNameMap(string filePath)
        {
            return GetMap<string>(filePath, MapperIndexesRegistry.NameMapIndex);
        }

        /// <summary>
        /// T must match the key type the writer used for mapIndex. That is Guid for ExchIdMapIndex
        /// and string for NameMapIndex, as the two public wrappers pass.
        /// </summary>
        private static IDataMap<T, PSRoleGroup> GetMap<T>(string filePath, string mapIndex)
        {
            return new DumpMapProvider<T, PSRoleGroup>(filePath, GetSerializer(), new DefaultBinaryMapStorage<T>(filePath, mapIndex)).GetDataMap();
        }

        private static ISerializer<PSRoleGroup> GetSerializer()
        {
            return new TextSerializer<PSRoleGroup>(new JsonObjectTextConveter<PSRoleGroup>());
        }
    }
}
