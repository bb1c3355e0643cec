// Part of Ellavan.DDC.FileServersConfiguration, missing from the tree; written from its callers (084 DataSourceProvider).
using System;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;
using Ellavan.DDC.FileServersCore;

namespace Ellavan.DDC.FileServersConfiguration
{
    /// <summary>
    /// The file servers data source uses the classification database's common tables and stored
    /// procedures (078); its auditor id is the file servers source type id (102) of 080's query
    /// builder, chosen here: the tree pairs no other id with it.
    /// </summary>
    public class FileServersDataDiscoveryTableNamesAccessor : DataDiscoveryTableNamesAccessor
    {
        public FileServersDataDiscoveryTableNamesAccessor()
            : base(
                DataClassificationTableNames.DataClassificationObjectsTableName,
                DataClassificationTableNames.DataClassificationReferencesTableName,
                DataClassificationTableNames.DataClassificationClassesTableName,
                DataClassificationTableNames.DataClassificationSourcesTableName,
                DataClassificationTableNames.DCMonitoringPlansTableName,
                DataClassificationTableNames.DCMonitoringPlanItemsTableName,
                DataClassificationTableNames.DataClassificationPropertiesTableName,
                DataClassificationTableNames.DataClassificationPropertyNamesTableName,
                DataClassificationStoredProcedureNames.SpInitBulkOperationName,
                DataClassificationStoredProcedureNames.SpEndBulkOperationName,
                DataClassificationStoredProcedureNames.SpDeleteHiddenDataClassificationObjectsName,
                DataClassificationStoredProcedureNames.SpCreateReplicaTablesName,
                DataClassificationStoredProcedureNames.SpSwitchReplicaTablesName,
                DataClassificationStoredProcedureNames.SpRenameMonitoringPlansName,
                DataClassificationTableNames.DataClassificationObjectsCountByClassesTableName,
                FileServersDcObjectTypesQueryBuilder.SourceTypeId)
        {
        }
    }
}
