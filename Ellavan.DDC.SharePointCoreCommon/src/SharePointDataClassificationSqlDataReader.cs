/*
 * SQL classification reader for SharePoint. Once the connection opens, it checks whether the SIT
 * table has the permissions-missing column and drops that field from the read list if it does not.
 * Before classifications are read, it refreshes the folder cache for each object whose Type is 0.
 * Reading missing classifications from the path cache yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointDataClassificationSqlDataReader : DataClassificationSqlDataReader
    {
        /// <summary>
        /// The same instance the base receives, kept with its SharePoint type so UpdateObjectsCache
        /// can be called.
        /// </summary>
        private readonly SharePointDataFolderClassificationsReader _spObjectsCacheReader;
        public SharePointDataClassificationSqlDataReader(
            DataDiscoveryConfiguration configuration,
            IDataDiscoveryTableNamesAccessor tableNamesAccessor,
            IDcObjectTypesQueryBuilder dcObjectTypesQueryBuilder,
            IDataRecordConvertor dataRecordConvertor,
            SharePointDataFolderClassificationsReader objectsCacheReader,
            ILogWriter logWriter,
            IDataObjectsSqlDataRecordFields sqlDataRecordFields) : base(
                configuration,
                tableNamesAccessor, 
                dcObjectTypesQueryBuilder,
                dataRecordConvertor,
                objectsCacheReader,
                logWriter,
                sqlDataRecordFields
            )
        {
            _spObjectsCacheReader   = objectsCacheReader;
        }

        private SharePointDataFolderClassificationsReader GetSpObjectsCacheReader()
        {
            return _spObjectsCacheReader;
        }
        /// <summary>
        /// The query returns a row only when the SIT table has the named column. The name matches
        /// the field removed in FilterUnnecessarySqlDataRecordFields.
        /// </summary>
        private string GetIsLacksPermissionOnSiteCollectionColumnExistingSelectCommandString()
        {
            return "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE " +
                "TABLE_NAME = 'SIT' AND COLUMN_NAME = 'IS_PERMISSIONS_TO_READ_SITE_COLLECTION_SECURITY_MISSING'";
        }

        /// <summary>
        /// Runs after the connection opens, because the schema check needs Connection.
        /// </summary>
        protected override void OnOpened()
        {
            FilterUnnecessarySqlDataRecordFields();
        }

        /// <summary>
        /// Older databases without the column would otherwise have that field requested during
        /// reads.
        /// </summary>
        private void FilterUnnecessarySqlDataRecordFields()
        {
            if (!GetIsLacksPermissionOnSiteCollectionColumnExists())
            {
                SqlDataRecordFields.SqlFields.Remove("IS_PERMISSIONS_TO_READ_SITE_COLLECTION_SECURITY_MISSING");
            }
        }

        /// <summary>
        /// If no row comes back, ExecuteScalar returns null, so a database without the column
        /// returns false.
        /// </summary>
        private bool GetIsLacksPermissionOnSiteCollectionColumnExists()
        {
            using (var command = new SqlCommandCreator())
            {
                return command
                            .Create(Connection, GetIsLacksPermissionOnSiteCollectionColumnExistingSelectCommandString(), Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout)
                            .ExecuteScalar() != null;
            }
        }

        protected override void OnClassificationReading(HashSet<DataClassificationObject> dcObjects)
        {
            // Works on a copy, so the caller's set is not changed. Only objects with Type equal to
            // 0 stay in the copy.
            HashSet<DataClassificationObject> dcFolders = new HashSet<DataClassificationObject>(dcObjects);
            dcFolders.RemoveWhere(dataClassificationObject => dataClassificationObject.Type != 0);
            foreach (DataClassificationObject dataClassificationObject in dcFolders)
            {
                GetSpObjectsCacheReader().UpdateObjectsCache(dataClassificationObject);
            }
        }

        /// <summary>
        /// Returns an empty sequence for any input, including an empty or null set.
        /// </summary>
        public override IEnumerable<DataClassificationObject> ReadMissingClassificationsCache(HashSet<DataClassificationPathCache> cacheObjects)
        {
            return new DataClassificationObject[]{};
        }
    }
}
