// Written from its callers (163's, 147's and 126's FullImport classes): the type was lost from this
// assembly. The full counterpart of IncrementalImport: one bulk session that initializes a new
// session at the session time, imports every item, flushes, stamps the time and finishes the bulk.
using System;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.SitLib.Upload.Importer
{
	public abstract class FullImport<TSnapshot> : CommonImport<TSnapshot>
	{
		public FullImport(
			ImportSessionConfiguration isc, DbConnectionConfiguration dbc,
			ImportTask<TSnapshot> it, IBulkInitiator bulker, IItemSnapshotImport<TSnapshot> itemImporter,
			AclForeignKeyInfo afki, ITraceLogger trace, ICancellationToken cancellationToken)
			: base(isc, dbc, it, bulker, itemImporter, afki, trace, cancellationToken)
		{
		}

		/// <summary>
		/// The database operators come from the given creation policy instead of the retrying
		/// factory. The bulk copy factory is kept as given: this assembly's BulkDataManager builds
		/// its own SQLBulkCopyManager.
		/// </summary>
		public FullImport(
			ImportSessionConfiguration isc, DbConnectionConfiguration dbc,
			ImportTask<TSnapshot> it, IBulkInitiator bulker, IItemSnapshotImport<TSnapshot> itemImporter,
			AclForeignKeyInfo afki, ITraceLogger trace, ICancellationToken cancellationToken,
			ICreationPolicy<IDatabaseOperator> primeDbOperatorPolicy, IBulkCopyManagerFactory bulkCopyManagerFactory)
			: this(isc, dbc, it, bulker, itemImporter, afki, trace, cancellationToken)
		{
			if (primeDbOperatorPolicy != null)
				databaseOperator = new CreationPolicySupplier(primeDbOperatorPolicy);
			this.bulkCopyManagerFactory = bulkCopyManagerFactory;
		}

		protected IBulkCopyManagerFactory bulkCopyManagerFactory;

		public override void Import()
		{
			BulkDataManager bdm = null;
			ConfSessionManager csm = null;
			try
			{
				bdm = new BulkDataManager(dbConnectionConfig.ConnectionString, sessionConfiguration.MonitoringPlanName
					, sessionConfiguration.MoniroringPlanId, dbConnectionConfig.ImpersonationContextRunner, dbConnectionConfig.ConnectionTimeout, dbConnectionConfig.OperationTimeout
					, dbConnectionConfig.BulkInsertConstraintCheckMode, sessionConfiguration.BulkLimits, sessionConfiguration.ProductCode, bulker, trace
					, cancellationToken, databaseOperator, aclForeignKeys);
				csm = new ConfSessionManager(dbConnectionConfig.ConnectionString, sessionConfiguration.MonitoringPlanName, sessionConfiguration.MoniroringPlanId, dbConnectionConfig.ImpersonationContextRunner,
					dbConnectionConfig.ConnectionTimeout, dbConnectionConfig.OperationTimeout, sessionConfiguration.ProductCode, trace, dbConnectionConfig.DeadlockRetryConfiguration, cancellationToken);

				trace.TraceInformation("Initializing bulk operation for '" + sessionConfiguration.MonitoringPlanName + "' monitoring plan.");
				bdm.InitializeSession(sessionConfiguration.SessionDateTime, sessionConfiguration.IsZeroSession);

				trace.TraceInformation("Performing import operation for '" + sessionConfiguration.MonitoringPlanName + "' monitoring plan.");
				InternalImport(bdm, csm);

				bdm.Flush();
				bdm.UpdateSessionDateTime(sessionConfiguration.SessionDateTime);

				trace.TraceInformation("Finishing Bulk for '" + sessionConfiguration.MonitoringPlanName + "' monitoring plan.");
				bdm.FinishBulk();
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception exception)
			{
				cancellationToken.ThrowIfCancellationRequested();
				trace.TraceInformation(string.Format(
					"The import operation for '{0}' monitoring plan was canceled due to next error: '{1}'",
					sessionConfiguration.MonitoringPlanName, exception));
				bdm?.FinishBulk();
				throw;
			}
			finally
			{
				csm?.Dispose();
				bdm?.Dispose();
			}
		}

		private sealed class CreationPolicySupplier : IValueSupplier<IDatabaseOperator>
		{
			private readonly ICreationPolicy<IDatabaseOperator> policy;

			public CreationPolicySupplier(ICreationPolicy<IDatabaseOperator> policy)
			{
				this.policy = policy;
			}

			public IDatabaseOperator GetValue() => policy.Create();
		}
	}
}
