/*
 * Locates and opens Azure AD snapshots in the short-term archive. Each loader builds default
 * common settings for the Azure AD audited system. It then gets the snapshot information manager
 * for the managed object's repository path, picks one snapshot and decompresses it. The Azure and
 * Teams loaders wrap that info in their own snapshot types. A missing snapshot gives null instead
 * of an exception.
 */
using System;
using System.Linq;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;
using Ellavan.O365.AzureAd.Snapshot;

internal static class SnapshotLoader
{
	internal static SnapshotInformationManager GetInformationManager(Guid managedObjectId)
	{
		var commonSettings = CommonSettingsUpdaterAccumulated.CreateDefaultCommonSettings(AzureAdConfigurationProvider.AzureAdAuditedSystemGuid);
		return GetInformationManager(managedObjectId, commonSettings);
	}

	internal static TeamsSnapshot GetTeamsSnapshot(DateTime snapshotDateTime, Guid azureAdGuid)
	{
		var info = GetAzureSnapshotInfo(snapshotDateTime, azureAdGuid);
		if (info == null)
			return null;

		return TeamsSnapshotFactory.CreateSnapshot(info, false);
	}

	internal static AzureSnapshot GetAzureSnapshot(DateTime snapshotDateTime, Guid azureAdGuid)
	{
		var info = GetAzureSnapshotInfo(snapshotDateTime, azureAdGuid);
		if (info == null)
			return null;

		return AzureSnapshotFactory.CreateSnapshot(info);
	}

	internal static AzureSnapshotInfo GetAzureSnapshotInfo(DateTime snapshotDateTime, Guid azureAdGuid)
	{
		var commonSettings = CommonSettingsUpdaterAccumulated.CreateDefaultCommonSettings(AzureAdConfigurationProvider.AzureAdAuditedSystemGuid);

		var manager = GetInformationManager(azureAdGuid, commonSettings);

		// A default DateTime picks the last listed snapshot. Any other value needs an exact
		// TimeOfSnapshot match, so a time that is one second off returns null.
		var snapshot = 
			snapshotDateTime != default(DateTime) 
			? manager.Snapshots.FirstOrDefault(x => x.TimeOfSnapshot == snapshotDateTime)
			: manager.Snapshots.LastOrDefault();

		if (snapshot == null)
			return null;

		return AzureSnapshotInfoFactory.CreateDecompressedSnapshot(snapshot, commonSettings.AuditArchive.ShortTermArchivePath, azureAdGuid, true, false);
	}

	/// <summary>
	/// The repository path comes from the managed object id and the archive path, built the same
	/// way as the channel file location in ScopeResultBuilder.
	/// </summary>
	private static SnapshotInformationManager GetInformationManager(Guid managedObjectId, Ellavan.AuditCoreHelpers.ConfigurationDataModel.CommonSettings commonSettings)
	{
		var path = new SnapshotRepositoryPathManager(managedObjectId, commonSettings.AuditArchive.ShortTermArchivePath, new AzureAdScopeNamingHandlerExternal(commonSettings.AuditArchive.ShortTermArchivePath)).GetManagedObjectPath();
		return new SnapshotInformationManagerFactoryNew().GetManager(path);
	}
}
