/*
 * Rebuilds the per-container snapshot session lists held in a state-in-time state object. For one
 * container it asks an optional factory for a snapshot reader. With a reader, the container's
 * entry is replaced by freshly read sessions; without one, an existing entry is kept or an empty
 * one is added. The batch overload runs this for each container, logging and skipping failures,
 * then drops stored entries whose container is no longer listed. The state object is changed in
 * place, and saving it is left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.O365.ExchangeOnline.StateInTime;

namespace Ellavan.O365.ExchangeOnline.StateInTime.Synchronization
{
	public class SnapshotConfigurationSync
	{

		private readonly StateInTimeStateConfiguration _configuration;
		private readonly Func<CommonContainerConfiguration, AuditDatabaseSnapshotService> _dbSnapshotReaderCreator;

		public SnapshotConfigurationSync(
			StateInTimeStateConfiguration configuration,
			Func<CommonContainerConfiguration, AuditDatabaseSnapshotService> dbSnapshotReaderCreator
			)
		{
			_configuration = configuration;
			_dbSnapshotReaderCreator = dbSnapshotReaderCreator;
		}

		public void Synchronyze(CommonContainerConfiguration configuration)
		{
			var target = configuration;
			Trace.TraceInformation("SVS [STM3] Uploading snapshot sessions info to ConfigurationStore");
			StateInTimeContainerInfo sitInfo = null;
			// The factory may return null; with no factory passed the reader is null as well.
			AuditDatabaseSnapshotService dbSnapshotReader = _dbSnapshotReaderCreator?.Invoke(target);
			if (dbSnapshotReader != null)
			{
				try
				{
					// The old entry is removed only after the read succeeds, so a failing read
					// leaves the stored entry as it was.
					sitInfo = FillinStateInTimeConfigurationDataModel(dbSnapshotReader, target);
					Trace.TraceInformation("SIT container info {0}", sitInfo);
					// Matching is by the container's Id, and every entry with that guid is
					// removed, so after the Add exactly one remains.
					_configuration.DatabaseContainers.RemoveAll(item => item.ContainerGuid == target.Id);
					_configuration.DatabaseContainers.Add(sitInfo);
				}
				catch (Exception ex)
				{
					Trace.TraceError("Filling SIT configuration data for {0} failed with error {1}", target.Id, ex);
				}
			}
			else
			{
				// Without a reader the stored sessions are left untouched; a new container only
				// gets a placeholder entry with no sessions.
				sitInfo = _configuration.DatabaseContainers.FirstOrDefault(item => item.ContainerGuid == target.Id);
				if (sitInfo == null)
					_configuration.DatabaseContainers.Add(new StateInTimeContainerInfo() { ContainerGuid = target.Id });
			}
		}

		public void Synchronyze(IEnumerable<CommonContainerConfiguration> containers)
		{
			Trace.TraceInformation("SIT snapshot synchronizing started...");
			foreach (var container in containers)
			{
				try
				{
					Synchronyze(container);
				}
				catch (Exception ex)
				{
					Trace.TraceError("Sync snapshot sessions for {0} failed with error {1}", container.AuditSystemSettings.ContainerName, ex);
				}
			}
			// Pruning compares against AuditSystemSettings.ContainerId. An empty container list
			// removes every stored entry from both lists, and containers is enumerated again for
			// each stored entry.
			try
			{
				_configuration.DatabaseContainers.RemoveAll(item => !(containers.Any(container => container.AuditSystemSettings.ContainerId == item.ContainerGuid)));
				_configuration.LongTermContainers.RemoveAll(item => !(containers.Any(container => container.AuditSystemSettings.ContainerId == item.ContainerGuid)));
			}
			catch (Exception ex)
			{
				Trace.TraceError("RemoveAll failed with error {0}", ex);
			}
			Trace.TraceInformation("SIT snapshot synchronizing finished...");
		}

		private StateInTimeContainerInfo FillinStateInTimeConfigurationDataModel(AuditDatabaseSnapshotService snapshotReader, CommonContainerConfiguration containerConfiguration)
		{
			var sessionTimes = snapshotReader.ReadItemDatabaseSessions(containerConfiguration);
			var containerInfo = new StateInTimeContainerInfo()
			{
				ContainerGuid = containerConfiguration.Id,
				ZeroSessionIdentificator = Guid.Empty
			};
			// Each session time gets a fresh Guid, so session identifiers change on every sync
			// that has a reader.
			containerInfo.Sessions.AddRange(sessionTimes.Select(ConvertSessionTimeToSessionInfo));
			if (snapshotReader.ZeroSessionExists)
			{
				var zeroSessionDateTime = snapshotReader.ZeroSessionDateTime;
				// This is exact DateTime equality: a zero session at 10:00:00 matches only a
				// session read with the same tick value, and with no match the identificator stays
				// Guid.Empty.
				var identificator = containerInfo.Sessions.FirstOrDefault(item => item.SessionDateTime.Equals(zeroSessionDateTime));
				containerInfo.ZeroSessionIdentificator = identificator?.Identificator ?? Guid.Empty;
			}
			return containerInfo;
		}

		private StateInTimeSessionInfo ConvertSessionTimeToSessionInfo(DateTime sessionTime)
		{
			return new StateInTimeSessionInfo()
			{
				Identificator = Guid.NewGuid(),
				SessionDateTime = sessionTime
			};
		}
	}
}
