// Part of Ellavan.DDC.SharePointConfiguration, missing from the tree; written from its callers (084 DataSourceProvider).
using System;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;
using Ellavan.DDC.SharePointCoreCommon;

namespace Ellavan.DDC.SharePointConfiguration
{
    /// <summary>
    /// The SharePoint data sources use the classification database's common tables and stored
    /// procedures (078). The six SharePoint procedures stand nowhere in the tree: their names are
    /// chosen here from the parameter names, and the auditor id is 086's SharePoint API type id
    /// (300), chosen here too.
    /// </summary>
    public class SharePointDataDiscoveryTableNamesAccessor : SharePointCommonDataDiscoveryTableNamesAccessor
    {
        public SharePointDataDiscoveryTableNamesAccessor()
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
                300,
                "sp_CalculateSensitiveData",
                "sp_CalculateReferencedAttributes",
                "sp_GetGuidsFromNaSit",
                "sp_GetParentForObjectList",
                "sp_GetObjectPaths",
                "sp_GetTreeForSiteCollection")
        {
        }
    }
}
