/*
 * Reads the state-in-time configuration for an audited system, rebuilds one container's session
 * lists from the long-term archive reader and, when available, a database reader, and writes the
 * state back. The public Synchronize first takes a handle named after the audited system and then
 * runs the unlocked overload. That overload reads the state, lets SnapshotConfigurationSync change
 * its LongTermContainers and DatabaseContainers lists in place, then saves the same object.
 * Sessions in the long-term list are dropped when a non-zero database session has the same time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.Services.Threading;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.ADA.StorageAuditConfiguration;

namespace Ellavan.ADA.Common.Snapshot
{
	public class SitConfigurationSync
	{
		/// <summary>
		/// The handle name is the literal prefix, an underscore and the Guid, so every caller
		/// passing the same auditedSystemId gets the same name.
		/// </summary>
		public static SingleInstance CreateSitSyncHandle(Guid auditedSystemId)
		{
			return new SingleInstance($@"{@"SitSyncForST_"}_{auditedSystemId}");
		}

        #region public static void Synchronize(CommonContainerConfiguration configuration, ILongTermArchiveSnapshotReader ltaSnapshotReader,
        /// <summary>
        /// Synchronizes State-in-Time configuration (events grop information) with actual snapshot database and long term archive.
        /// </summary>
        /// <param name="configuration">Current object configuration</param>
        /// <param name="ltaSnapshotReader">Long term archive reader object</param>
        /// <param name="auditedSystemId">The Id of the audited system for which configuration should be updated</param>
        public static void Synchronize(
            CommonContainerConfiguration configuration,
            ILongTermArchiveSnapshotReader ltaSnapshotReader,
            Guid auditedSystemId,
            Func<CommonContainerConfiguration, IAuditDatabaseSnapshotReader> dbSnapshotReaderCreator = null)
        {
            using (var sitSyncHandle = CreateSitSyncHandle(auditedSystemId))
            {
                // Waits with an infinite timeout before synchronizing; the using block disposes
                // the handle after the inner call returns or throws.
                sitSyncHandle.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);

                Synchronize(configuration, ltaSnapshotReader, dbSnapshotReaderCreator);
            }
        }

        /// <summary>
        /// Takes no handle itself, so callers that skip the overload above get no serialization per
        /// audited system.
        /// </summary>
        public static void Synchronize(
            CommonContainerConfiguration configuration,
            ILongTermArchiveSnapshotReader ltaSnapshotReader,
            Func<CommonContainerConfiguration, IAuditDatabaseSnapshotReader> dbSnapshotReaderCreator)
        {
            // Nothing is read or written when there are no scope settings.
            if (!CollectionHelpers.HasItems(configuration.ScopeCommonSettings))
            {
                return;
            }

			var stateInTimeConfigurator = new StateInTimeConfigurator(
				configuration.AuditSystemSettings.Id.ToString(), ConfigServerFactory.GetInstance()
			);

			var stateInTimeConfiguration = stateInTimeConfigurator.ReadState();

			// Receives the state object by reference, so its changes are what UpdateState saves
			// below.
			var LongTermContainer = new SnapshotConfigurationSync(stateInTimeConfiguration, ltaSnapshotReader, dbSnapshotReaderCreator);
			LongTermContainer.Synchronyze(configuration);

			stateInTimeConfigurator.UpdateState(stateInTimeConfiguration);
        }
		#endregion
	}

	public class SnapshotConfigurationSync
	{
		/// <summary>
		/// State shared with the caller and changed in place; entries are keyed by ContainerGuid.
		/// </summary>
		private readonly StateInTimeStateConfiguration _configuration;
		private readonly ILongTermArchiveSnapshotReader _snapshotReader;
		private readonly Func<CommonContainerConfiguration, IAuditDatabaseSnapshotReader> _dbSnapshotReaderCreator;

		public SnapshotConfigurationSync(
			StateInTimeStateConfiguration configuration,
			ILongTermArchiveSnapshotReader ltaSnapshotReader,
			Func<CommonContainerConfiguration, IAuditDatabaseSnapshotReader> dbSnapshotReaderCreator)
		{
			_configuration = configuration;
			_dbSnapshotReaderCreator = dbSnapshotReaderCreator;
			_snapshotReader = ltaSnapshotReader;
		}

		#region public void Synchronyze(CommonContainerConfiguration configuration)
		public void Synchronyze(CommonContainerConfiguration configuration)
		{
			Trace.TraceInformation("Start to synchronize SiT configuration with database.");

			StateInTimeContainerInfo LongTermContainer = null;
			StateInTimeContainerInfo DatabaseContainer = null;

			try
			{
				// If reading throws, the old long-term entry stays, because RemoveAll runs only
				// after a successful read, and LongTermContainer stays null.
				LongTermContainer = GetContainerInfo(_snapshotReader, configuration);

				Trace.TraceInformation("Synchronize long term.\n{0}", LongTermContainer);

				_configuration.LongTermContainers.RemoveAll(x => x.ContainerGuid == configuration.Id);
				_configuration.LongTermContainers.Add(LongTermContainer);
			}
			catch (Exception e)
			{
				Trace.TraceError("Failed to analyze long term archive snapshot whereabouts related to container {0}.\n{1}", configuration.Id, e);
			}

			// A null creator or a null reader takes the else branch, which keeps the stored
			// database entry.
			var dbSnapshotReader = _dbSnapshotReaderCreator?.Invoke(configuration);
			if (dbSnapshotReader != null)
			{
				try
				{
					DatabaseContainer = GetContainerInfo(dbSnapshotReader, configuration);

					Trace.TraceInformation("Synchronize database.\n{0}", DatabaseContainer);

					_configuration.DatabaseContainers.RemoveAll(x => x.ContainerGuid == configuration.Id);
					_configuration.DatabaseContainers.Add(DatabaseContainer);
				}
				catch (Exception e)
				{
					Trace.TraceError("Failed to analyze database snapshot whereabouts related to container {0}.\n{1}", configuration.Id, e);
				}
			}
			else
			{
				// If no entry exists, an empty placeholder is added but not assigned here, so the
				// step below is skipped on this run.
				DatabaseContainer = _configuration.DatabaseContainers.FirstOrDefault(x => x.ContainerGuid == configuration.Id);
				if (DatabaseContainer == null)
				{
					_configuration.DatabaseContainers.Add(new StateInTimeContainerInfo { ContainerGuid = configuration.Id });
				}
			}

			// LongTermContainer is the same object already stored, so removals change the saved
			// state. Example: database sessions at 10:00 (the zero session) and 11:00, archive at
			// 10:00, 11:00 and 12:00; the archive keeps 10:00 and 12:00. With no zero session the
			// identifier is Guid.Empty, so every database time is removed.
			if (LongTermContainer != null && DatabaseContainer != null)
			{
				foreach (var sessionInfo in DatabaseContainer.Sessions)
				{
					if (sessionInfo.Identificator != DatabaseContainer.ZeroSessionIdentificator)
					{
						LongTermContainer.Sessions.RemoveAll(x => x.SessionDateTime == sessionInfo.SessionDateTime);
					}
				}
			}
		}
		#endregion

		#region public void Synchronyze(IEnumerable<CommonContainerConfiguration>  containers)
		/// <summary>
		/// Each container gets its own try/catch, so one failure does not stop the rest.
		/// </summary>
		public void Synchronyze(IEnumerable<CommonContainerConfiguration>  containers)
		{
			Trace.TraceInformation("Start to synchronize events groups information with database and long term archive.");

			foreach (var container in containers)
			{
				try
				{
					Synchronyze(container);
				}
				catch (Exception e)
				{
					Trace.TraceError("Failed to organize synchronyzation process of events group {0}.\n{1}", container.AuditSystemSettings.ContainerName, e);
				}
			}

			try
			{
				// Drops stored entries whose ContainerGuid matches no container's ContainerId;
				// containers is enumerated again for each entry.
				_configuration.DatabaseContainers.RemoveAll(x => !containers.Any(y => y.AuditSystemSettings.ContainerId == x.ContainerGuid));
				_configuration.LongTermContainers.RemoveAll(x => !containers.Any(y => y.AuditSystemSettings.ContainerId == x.ContainerGuid));
			}
			catch (Exception e)
			{
				Trace.TraceError("Failed to perform the filling of internal containers: {0}", e);
			}
			
			Trace.TraceInformation("Events groups information synchronyzation is complete.");
		}
		#endregion

		private StateInTimeContainerInfo GetContainerInfo(ILongTermArchiveSnapshotReader snapshotReader, CommonContainerConfiguration container)
		{
			var snapshots = snapshotReader.ReadSnapshots(container);

			var result = new StateInTimeContainerInfo() { ContainerGuid = container.Id };

			// Grouping gives one session per distinct time; every session gets a new random Guid,
			// so identifiers change on every run.
			result.Sessions.AddRange(snapshots.GroupBy(x => x.TimeOfSnapshot).Select(by => ConvertToSessionInfo(by.Key)));

			return result;
		}

		private StateInTimeContainerInfo GetContainerInfo(IAuditDatabaseSnapshotReader snapshotReader, CommonContainerConfiguration container)
		{
			var snapshots = snapshotReader.ReadItemDatabaseSessions(container);

			var result = new StateInTimeContainerInfo()
			{
				ContainerGuid = container.Id,
				ZeroSessionIdentificator = Guid.Empty,
			};

			// No grouping here, so duplicate times stay as separate sessions.
			result.Sessions.AddRange(snapshots.Select(ConvertToSessionInfo));

			if (snapshotReader.ZeroSessionExists)
			{
				// The first session whose time equals the reader's zero-session time is marked;
				// with no match the identifier stays Guid.Empty.
				var sessionInfo = result.Sessions.FirstOrDefault(x => x.SessionDateTime.Equals(snapshotReader.ZeroSessionDateTime));

				result.ZeroSessionIdentificator = sessionInfo?.Identificator ?? Guid.Empty;
			}

			return result;
		}

		private StateInTimeSessionInfo ConvertToSessionInfo(DateTime dateTime)
		{
			return new StateInTimeSessionInfo() { Identificator = Guid.NewGuid(), SessionDateTime = dateTime };
		}
	}
}
