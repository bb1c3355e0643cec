/*
 * Picks the snapshot that a read-only storage is built from and unpacks it into a temporary
 * folder. The constructor reads the subsystem state attribute once to fix the mode.
 * CreateSnapshotStorage then chooses a snapshot from the manager's list and the temporary settings
 * file, saves that choice back to the file, and decompresses the chosen snapshot.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCoreHelpers.DataCollectionStatus;
using Ellavan.AzureAd.Snapshot;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;
using Ellavan.O365.AzureAd.Resources;
using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureAd.Snapshot
{
	internal class StorageFactory
	{
		/// <summary>
		/// True only when the subsystem state attribute reads exactly "TermStoragePerSnapshot"; a
		/// missing attribute or a failed read leaves it false.
		/// </summary>
		private bool termStoragePerSnapshot;

		private readonly SnapshotInformationManager manager;

		private readonly string shortTermRepositoryPath;

		private readonly string settingsFilePath;

		private readonly Guid scopeItemId;

		public StorageFactory(SnapshotInformationManager manager, string settingsPath, string shortTermRepositoryPath, Guid scopeItemId)
		{
			this.manager = manager;
			this.shortTermRepositoryPath = shortTermRepositoryPath;
			this.scopeItemId = scopeItemId;
			this.settingsFilePath = settingsPath;
			this.SetSubsystemState(this.scopeItemId);
		}

		private void SetSubsystemState(Guid scopeItemId)
		{
			try
			{
				Ellavan.AuditCore.IACNodeAttribute val = null;
				Ellavan.AuditCore.IACNodeAttribute iacNodeAttribute = new SubsystemCollectionStatusManager(scopeItemId, AzureAdConfigurationProvider.AzureAdAuditedSystemGuid, TechnicalResources.AzureAdSnapshotCollectorWorkflowSubsystem).GetOrCreateSubsystemNode().CheckAttribute(DataCollectionStatusNames.SubsystemStateAttribute);
				if (iacNodeAttribute != null)
				{
					val = iacNodeAttribute;
				}

				if (val != null)
				{
					string @string = val.GetString();
					string text = @string;
					termStoragePerSnapshot = text.Equals("TermStoragePerSnapshot");
				}
			}
			catch (Exception ex)
			{
				// The error is only traced, so construction still succeeds and the factory uses
				// the settings-file mode.
				Trace.TraceError("Failed gathering information about selected storage [{0}].", new object[1]
				{
					ex
				});
			}
		}

		public SnapshotReadOnlyStorage CreateSnapshotStorage()
		{
			// With no snapshots there is nothing to open, so the method returns null.
			SnapshotInformation lastSnapshot = manager.Snapshots.LastOrDefault();
			if (lastSnapshot == null)
			{
				return null;
			}

			SnapshotSettingsManager snapshotSettingsManager = new SnapshotSettingsManager(settingsFilePath);
			SnapshotInformation snapshotInformation = null;
			// In per-snapshot mode the newest snapshot is used directly.
			if (termStoragePerSnapshot)
			{
				snapshotInformation = lastSnapshot;
			}
			else
			{
				SnapshotSettings snapshotSettings = snapshotSettingsManager.DeserializeTempFile();
				// Example: the settings hold current S2 and last S3, and S3 is still the newest,
				// so S2 is kept. Once S4 appears, the names no longer match and the snapshot
				// before S4 is chosen, or S4 itself if it has none.
				if (snapshotSettings != null && snapshotSettings.LastSnapshot.Equals(lastSnapshot.Name))
				{
					snapshotInformation = SnapshotInfoLoader.Create(snapshotSettings.CurrentSnapshot);
				}
				else
				{
					SnapshotInformation snapshotInformation2 = manager.Previous(lastSnapshot);
					snapshotInformation = snapshotInformation2 ?? lastSnapshot;
				}
			}

			// Saving both the chosen name and the newest name lets the next call tell whether a
			// newer snapshot has arrived since.
			snapshotSettingsManager.SerializeTempFile(new SnapshotSettings(snapshotInformation.Name, lastSnapshot.Name));
			SnapshotTempManager snapshotTempManager = new SnapshotTempManager(scopeItemId, shortTermRepositoryPath, false, false);
			SnapshotReadOnlyStorage snapshotReadOnlyStorage = new SnapshotReadOnlyStorage(snapshotTempManager.DecompressToTempIfNeeded(snapshotInformation));
			Trace.TraceInformation("Files for snapshot [" + snapshotInformation.Name + "] were decompressed successfully in temporary folder. LAR will use this temporary folder.");
			return snapshotReadOnlyStorage;
		}
	}
}
