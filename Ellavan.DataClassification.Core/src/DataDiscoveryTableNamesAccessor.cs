/*
 * Holds the names of the data-classification tables and stored procedures, plus an auditor id
 * parameter, which a concrete subclass supplies through the constructor. The objects and
 * references table names depend on an upload mode. A new instance starts in NoNeedUpdate and
 * returns the main tables; Update can switch callers to the "_Upload" variants until the mode is
 * set back. Every other name is returned exactly as passed in.
 */
using Ellavan.DataClassification.Interfaces;


namespace Ellavan.DataClassification.Core
{
	public abstract class DataDiscoveryTableNamesAccessor : IDataDiscoveryTableNamesAccessor
	{
		/// <summary>
		/// Appended to the objects and references table names to form the upload table names, so
		/// "DataObjects" becomes "DataObjects_Upload".
		/// </summary>
		private static readonly string tempTableNameSuffix = "_Upload";

		private readonly string dcObjectTableName;
		private readonly string dcReferenceTableName;

		private readonly string dcTempObjectTableName;
		private readonly string dcTempReferenceTableName;
		private DataDiscoveryUploadMode dataDiscoveryUpload;


		private readonly string dcClassesTableName;
		private readonly string dcSourcesTableName;
		private readonly string dcMonitoringPlansTableName;
		private readonly string dcMonitoringPlanItemsTableName;
		private readonly string dcObjectsPropertyTableName;
		private readonly string dcPropertyNamesTableName;
		private readonly string dcObjectsCountByClassesTableName;

		private readonly string dcBulkOperationProcedureName;
		private readonly string dcEndBulkOperationProcedureName;
		private readonly string deleteHiddenDataProcedureName;
		private readonly string createReplicaTablesProcedureName;
		private readonly string switchReplicaTablesProcedureName;
		private readonly string renameMonitoringPlansProcedureName;
		private readonly int storedProcedureParameterAuditorId;


		/// <summary>
		/// Every name is a positional string, so swapping two arguments in a subclass call still
		/// compiles; note that the objects-count table name comes after the procedure names, not
		/// with the other tables.
		/// </summary>
		protected DataDiscoveryTableNamesAccessor(
			string dcObjectsTableName,
			string dcReferencesTableName,
			string dcClassesTableName,
			string dcSourcesTableName,
			string monitoringPlansTableName, string monitoringPlanItemsTableName,
			string dcPropertiesTableName,
			string dcPropertyNamesTableName,
			string initBulkOperationProcedureName,
			string endBulkOperationProcedureName,
			string deleteHiddenDataProcedureName,
			string createReplicaTablesProcedureName,
			string switchReplicaTablesProcedureName,
			string renameMonitoringPlansProcedureName,
			string dataObjectsCountByClassesTableName,
			int storedProcedureParameterAuditorId)
		{
			// Setting the mode first means a new instance reports the main table names until
			// Update is called.
			this.SetDataDiscoveryUpload(DataDiscoveryUploadMode.NoNeedUpdate);

			// Null objects and references names become empty strings. The upload names are built
			// from the raw arguments, so a null base still yields "_Upload", because C#
			// concatenation treats null as empty.
			this.dcObjectTableName = dcObjectsTableName ?? string.Empty;
			this.dcReferenceTableName = dcReferencesTableName ?? string.Empty;

			this.dcTempObjectTableName = dcObjectsTableName + tempTableNameSuffix;
			this.dcTempReferenceTableName = dcReferencesTableName + tempTableNameSuffix;

			// The remaining names are stored unchanged, so a null argument comes back as null from
			// its property.
			this.dcClassesTableName = dcClassesTableName;
			this.dcSourcesTableName = dcSourcesTableName;
			this.dcMonitoringPlansTableName = monitoringPlansTableName;
			this.dcMonitoringPlanItemsTableName = monitoringPlanItemsTableName;
			this.dcObjectsPropertyTableName = dcPropertiesTableName;
			this.dcPropertyNamesTableName = dcPropertyNamesTableName;
			this.dcBulkOperationProcedureName = initBulkOperationProcedureName;
			this.dcEndBulkOperationProcedureName = endBulkOperationProcedureName;
			this.deleteHiddenDataProcedureName = deleteHiddenDataProcedureName;
			this.createReplicaTablesProcedureName = createReplicaTablesProcedureName;
			this.switchReplicaTablesProcedureName = switchReplicaTablesProcedureName;
			this.renameMonitoringPlansProcedureName = renameMonitoringPlansProcedureName;
			this.dcObjectsCountByClassesTableName = dataObjectsCountByClassesTableName;
			this.storedProcedureParameterAuditorId = storedProcedureParameterAuditorId;
		}


		public DataDiscoveryUploadMode DataDiscoveryUpload => this.dataDiscoveryUpload;


		private void SetDataDiscoveryUpload(DataDiscoveryUploadMode value)
        {
            this.dataDiscoveryUpload = value;
        }


        /// <summary>
        /// Takes effect on the next read of DataObjectsTableName and DataObjectReferencesTableName,
        /// since those properties compute their result on every access.
        /// </summary>
        public void Update(DataDiscoveryUploadMode dataDiscoveryUpload)
        {
            this.SetDataDiscoveryUpload(dataDiscoveryUpload);
        }


        /// <summary>
        /// Only NoNeedUpdate picks the main table; every other upload mode picks the upload table.
        /// </summary>
        public string DataObjectsTableName =>
			DataDiscoveryUpload == DataDiscoveryUploadMode.NoNeedUpdate ? this.dcObjectTableName : this.dcTempObjectTableName;


		/// <summary>
		/// With a references base of "References", any mode other than NoNeedUpdate returns
		/// "References_Upload".
		/// </summary>
		public string DataObjectReferencesTableName =>
			DataDiscoveryUpload == DataDiscoveryUploadMode.NoNeedUpdate
				? this.dcReferenceTableName
				: this.dcTempReferenceTableName;


		public string DataObjectClassesTableName => this.dcClassesTableName;


		public string DataObjectSourcesTableName => this.dcSourcesTableName;


		public string MonitoringPlansTableName => this.dcMonitoringPlansTableName;
		public string MonitoringPlanItemsTableName => this.dcMonitoringPlanItemsTableName;


		public string DataObjectPropertiesTableName => this.dcObjectsPropertyTableName;
		public string DataObjectPropertyNamesTableName => this.dcPropertyNamesTableName;
		public string DataObjectsCountByClassesTableName => this.dcObjectsCountByClassesTableName;


		public string InitBulkOperationProcedureName => this.dcBulkOperationProcedureName;


		public string EndBulkOperationProcedureName => this.dcEndBulkOperationProcedureName;


		public string DeleteHiddenDataProcedureName => this.deleteHiddenDataProcedureName;


		public string CreateReplicaTablesProcedureName => this.createReplicaTablesProcedureName;


		public string SwitchReplicaTablesProcedureName => this.switchReplicaTablesProcedureName;


		public string RenameMonitoringPlansProcedureName => this.renameMonitoringPlansProcedureName;


		/// <summary>
		/// Unlike the other members, this name comes from the static DataClassificationTableNames
		/// rather than the constructor, so it is the same for every subclass; its value comes from
		/// the constructor's auditor id.
		/// </summary>
		public string StoredProcedureParameterAuditorIDName => DataClassificationTableNames.StoredProcedureParameterAuditorID;

		public int StoredProcedureParameterAuditorID => this.storedProcedureParameterAuditorId;
	}
}
