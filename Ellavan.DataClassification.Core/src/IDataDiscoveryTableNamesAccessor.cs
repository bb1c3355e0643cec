/*
 * Contract exposing table names, stored procedure names and an auditor ID parameter as string and
 * int properties. Alongside them sit an Update method that takes a DataDiscoveryUploadMode and a
 * property that reports such a mode.
 */
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
    public interface IDataDiscoveryTableNamesAccessor
    {
        void Update(DataDiscoveryUploadMode dataDiscoveryUpload);

        DataDiscoveryUploadMode DataDiscoveryUpload { get; }

        string DataObjectsTableName { get; }

        string DataObjectReferencesTableName { get; }

        string DataObjectClassesTableName { get; }

        string DataObjectSourcesTableName { get; }

        string MonitoringPlansTableName { get; }

        string MonitoringPlanItemsTableName { get; }

        string DataObjectPropertiesTableName { get; }

        string DataObjectPropertyNamesTableName { get; }

        string DataObjectsCountByClassesTableName { get; }

        /// <summary>
        /// Procedure names are exposed here as properties rather than read from
        /// DataClassificationStoredProcedureNames directly.
        /// </summary>
        string InitBulkOperationProcedureName { get; }

        string EndBulkOperationProcedureName { get; }

        string DeleteHiddenDataProcedureName { get; }

        string CreateReplicaTablesProcedureName { get; }

        string SwitchReplicaTablesProcedureName { get; }

        string RenameMonitoringPlansProcedureName { get; }

        /// <summary>
        /// Gets the auditor identifier stored procedure parameter.
        /// </summary>
        /// <value>
        /// The auditor identifier stored procedure parameter.
        /// </value>
        int StoredProcedureParameterAuditorID { get; }

        /// <summary>
        /// Name paired with the integer value above; DataClassificationTableNames holds a constant
        /// with this same member name.
        /// </summary>
        string StoredProcedureParameterAuditorIDName { get; }
    }
}
