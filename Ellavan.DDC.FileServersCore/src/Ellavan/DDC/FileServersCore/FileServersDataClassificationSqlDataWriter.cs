/*
 * Writes file server classification results to SQL Server. Each call builds a fresh updater from
 * the writer's shared connection, cancellation source and logger. Nested category updates go
 * through the file server updater with the injected path splitter, while plain updates and
 * deletions use the generic table updater. After replica tables are renamed, SIT data preparation
 * runs through a stored procedure, using the upload mode recorded on the table-name accessor.
 * Object counts by class are refreshed by running another stored procedure once per batch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DDC.FileServersCore
{
	public class FileServersDataClassificationSqlDataWriter : DataClassificationSqlDataWriter
	{
		/// <summary>
		/// Handed to each nested categories updater, which uses it to expand file and folder paths
		/// into their parent folders.
		/// </summary>
		private IFolderPathSplitter _folderPathSplitter;

		private IFolderPathSplitter FolderPathSplitter => this._folderPathSplitter;

		public FileServersDataClassificationSqlDataWriter(
			DataDiscoveryConfiguration configuration,
			IDataClassificationDatabaseCreator dcDatabaseCreator,
			IObjectsCountByClasses objectsCountByClasses,
			IDiscoveryScanWriter discoveryScanWriter,
			IDataDiscoveryTableNamesAccessor tableNamesAccessor,
			Guid supportedDataSourceType,
			IDdcSupportedMonitoringPlanItemTypes supportedMonitoringPlanItemTypes,
			IDcObjectTypesQueryBuilder dcObjectTypesQueryBuilder,
			IFolderPathSplitter folderPathSplitter,
			IObjectsCountByClassesDataWriter objectsCountByClassesDataWriter,
			ILogWriter logWriter
		) : base(configuration, dcDatabaseCreator, objectsCountByClasses, discoveryScanWriter, tableNamesAccessor, supportedDataSourceType, supportedMonitoringPlanItemTypes, dcObjectTypesQueryBuilder, objectsCountByClassesDataWriter, logWriter)
		{
			this._folderPathSplitter = folderPathSplitter;
		}

		public override void UpdateNestedCategories(
			HashSet<DataClassificationPathCache> newDataObjects
		)
		{
			// A new updater is built on every call, so no updater state carries over from one set
			// of objects to the next.
			new FileServersDataDiscoveryNestedCategoriesUpdater(
				this.Configuration,
				this.CancellationSource,
				this.Connection,
				this._folderPathSplitter,
				this.LogWriter).Update(newDataObjects);
		}

		public override void Update(
			HashSet<DataClassificationPathCache> newDataObjects
		)
		{
			new DataClassificationTableUpdater(
				this.Configuration,
				this.CancellationSource,
				this.Connection,
				this.TableNamesAccessor,
				this.LogWriter).Update(newDataObjects);
		}

		public override void UpdateToDelete(HashSet<DataClassificationPathCache> newDataObjects)
		{
			new DataClassificationTableUpdater(
				this.Configuration,
				this.CancellationSource,
				this.Connection,
				this.TableNamesAccessor,
				this.LogWriter
				).UpdateToDelete(newDataObjects);
		}

		protected override void OnReplicaTablesRenamed()
		{
			// Takes the mode stored on the accessor, so SIT preparation after a rename follows the
			// upload mode already chosen for the current upload.
			this.OnUploadSitData(this.TableNamesAccessor.DataDiscoveryUpload);
		}

		protected override void OnUploadSitData(DataDiscoveryUploadMode dataDiscoveryUpload)
		{
			LogWriter.TraceInformation("Perparing update SIT data");
			using (var diagnostic = new SqlOperationScope(LogWriter))
			{
				// The procedure takes 1 for a full upload and 2 for every other mode, including
				// MonitoringPlanUpdate.
				var uploadMode = 
					SqlCommandCreator.CreateParameter(
						"@uploadDataType",
						SqlDbType.Int,
						dataDiscoveryUpload == DataDiscoveryUploadMode.ForceCompleteUpdate
							? 1
							: 2
					);

				// This call uses the attribute-calculation timeout rather than the general
				// SqlCommandTimeout, and it is given CancellationSource.
				SqlCommandCreator.AsyncExecuteStoredProcedure(
					this.Connection,
					@"[dbo].[dc_PrepareSitDataUpdate]",
					Configuration.CoreConfiguration.MatchingSettings.SqlCalculateRequiredAttributesCommandTimeout,
					CancellationSource,
					LogWriter,
					uploadMode
				);
			}
		}

		protected override void OnUpdateObjectsCountByClasses(
			UpdateObjectsCountAction action,
			int rowsPerBatch
		)
		{
			LogWriter.TraceInformation(@"Updating ObjectsCountByClasses");
			using (var diagnostic = new TimeDiagnostic(LogWriter, null))
			{
				// The contents of this sequence are ignored; only the number of chunks matters,
				// because it sets how many times the procedure runs. For example, rowsPerBatch
				// 2500 cut into chunks of 1000 gives chunks of 1000, 1000 and 500, so the
				// procedure runs three times.
				var rowsSequence = Enumerable.Repeat(0, rowsPerBatch);
				var batchSequence = BatchSequence.Batch(rowsSequence, Configuration.CoreConfiguration.MatchingSettings.UpdateObjectsCountByClassesRowsPerBatch);
				foreach (var _ in batchSequence)
				{
					LogWriter.TraceVerbose($"Executing dc_UpdateObjectsCountByClasses command with batch of {rowsPerBatch} rows");
					using (var sqlCommandCreator = new SqlCommandCreator())
					{
						SqlCommand command =
							sqlCommandCreator.Create(
								this.Connection,
								@"[dbo].[dc_UpdateObjectsCountByClasses]",
								Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout
							);

						command.CommandType =
							System.Data.CommandType.StoredProcedure;

						// The enum is sent as its underlying integer value.
						SqlCommandCreator.AddSqlParameter(
							command,
							"@updateAction",
							System.Data.SqlDbType.Int,
							Convert.ToInt32(action)
						);
						// The procedure receives the configured batch size, while the trace above
						// logs the method's rowsPerBatch argument.
						SqlCommandCreator.AddSqlParameter(
							command,
							"@rowsPerBatch",
							System.Data.SqlDbType.Int,
							Configuration.CoreConfiguration.MatchingSettings
								.UpdateObjectsCountByClassesRowsPerBatch
						);
						// Runs synchronously within the batch loop, unlike the SIT preparation
						// above.
						command.ExecuteNonQuery();
					}
				}
			}
		}
	}
}
