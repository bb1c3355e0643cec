/*
 * Defines the shared shape of a session import: it holds the configuration, bulk and database
 * factories and a per-item importer, and it runs every entry of the task's import list through
 * that item importer. Per-item failures are traced and passed to error-event subscribers so the
 * loop can go on. The run fails as a whole only when there are no subscribers or when every item
 * failed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Ellavan.Common.SitLib.Utils;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using Ellavan.Common.SitLib.XmlObjects;

namespace Ellavan.Common.SitLib.Upload.Importer
{
	public abstract
	class CommonImport<TSnapshot> : IImport
	{
		protected ImportTask<TSnapshot> it;
		protected ImportSessionConfiguration isc;
		protected DbConnectionConfiguration dbc;
		protected readonly ITraceLogger trace;
		protected readonly ICancellationToken cancellationToken;
		protected IBulkInitiator bulker;
		private protected ICreationPolicy<IDatabaseOperator> primeDbOperatorPolicy;
		private protected IBulkCopyManagerFactory bulkCopyManagerFactory;
		protected IItemSnapshotImport<TSnapshot> itemImporter;
		protected AclForeignKeyInfo afki;

		internal CommonImport(
			ImportSessionConfiguration isc, DbConnectionConfiguration dbc,
			ImportTask<TSnapshot> it, IBulkInitiator bulker, IItemSnapshotImport<TSnapshot> itemImporter,
			AclForeignKeyInfo afki,
			ITraceLogger trace, ICancellationToken ct,
			ICreationPolicy<IDatabaseOperator> primeDbOperatorPolicy, IBulkCopyManagerFactory bulkCopyManagerFactory)
		{
			this.isc = isc;
			this.dbc = dbc;
			this.bulker = bulker;
			this.it = it;
			this.itemImporter = itemImporter;
			this.afki = afki;
			this.trace = trace;

			// Only the cancellation token is checked for null; every other dependency is stored as
			// it was given.
			if (ct == null)
				throw new ArgumentNullException("ct", String.Empty);

			this.cancellationToken = ct;

			this.primeDbOperatorPolicy = primeDbOperatorPolicy;
			this.bulkCopyManagerFactory = bulkCopyManagerFactory;
		}

		public abstract void Import();

		protected abstract void OnFarmImportErrors(object sender, string mpItemName, SeverityLevel severity, Exception ex);

		public event ImportErrorEventHandler ImportErrorEvent;

		/// <summary>
		/// The return value tells the caller whether anyone received the error; InternalImport
		/// rethrows when nobody did.
		/// </summary>
		protected virtual bool RaiseImportErrorEvent(string mpItemName, SeverityLevel severity, Exception ex)
		{
			if (ImportErrorEvent != null)
			{
				ImportErrorEvent(this, mpItemName, severity, ex);
				return true;
			}
			return false;
		}

		/// <summary>
		/// updatedItemCount counts only the items that imported without throwing, and the check
		/// after the loop depends on it.
		/// </summary>
		protected virtual void InternalImport(BulkDataManager bdm, ConfSessionManager csm)
		{
			int updatedItemCount = 0;
			KeyValuePair<string, TSnapshot> sitem;

			foreach (var entry in it.ImportList)
			{
				sitem = entry;

				ThrowIfCancelled();

				try
				{
					trace.TraceInformation(
						"Importing " + sitem.Key + " of " + isc.MonitoringPlanName + "."
						);

					itemImporter.Import(sitem.Key, bdm, sitem.Value, OnFarmImportErrors);

					trace.TraceInformation(
						"Finished importing " + sitem.Key + " of " + isc.MonitoringPlanName + "."
						);

					updatedItemCount++;
				}
				catch (Exception ex)
				{
					// If cancellation was requested, the cancellation exception replaces the item
					// error and the loop stops.
					cancellationToken.ThrowIfCancellationRequested();

					trace.TraceError(
						String.Format(
							"Failed to import {0} of {1} because of: {2}. Proceeding to the next item (if any).",
							sitem.Key,
							isc.MonitoringPlanName,
							ex
							)
						);

					if (!RaiseImportErrorEvent(
						sitem.Key, SeverityLevel.Error, ex))
						throw;
				}
			}

			// An empty import list never throws here. Otherwise, with three items that all failed,
			// the count is 0, so a session failure exception is thrown. A zero session gets the
			// constructor without a date.
			if (updatedItemCount == 0 && it.ImportList.Count != 0) // Importing failed for all Farms
			{
				if (isc.IsZeroSession)
				{
					throw new SitSessionImportFailureException();
				}
				else
				{
					throw new SitSessionImportFailureException(isc.SessionDateTime);
				}
			}
		}

		protected void ThrowIfCancelled()
		{
			cancellationToken.ThrowIfCancellationRequested();
		}
	}
}
