using System;
using System.IO;
using System.Xml.Serialization;
using Ellavan.Auditing;
using Ellavan.Auditing.Services;
using Ellavan.Common.AzureApi.Common;

namespace Ellavan.O365.ExchangeOnline
{
	#region class Settings

	/// <summary>
	/// Tunable options for permission collection, persisted as XML by
	/// PermissionCollectionSettingsManager. Every field carries its default inline, so a file
	/// missing an element keeps that default when deserialized.
	/// </summary>
	public class PermissionCollectionSettings
	{
		#region // Constructor

		/// <summary>
		/// A public parameterless constructor is required by XmlSerializer, so removing it or
		/// adding a required parameter breaks loading.
		/// </summary>
		public PermissionCollectionSettings()
		{
		}

		#endregion

		#region Collecting Permissions

		private bool collectMailEnabledSecurityGroups = true;
		/// <summary>
		/// Each Collect* flag defaults to true, so a freshly created settings file collects every
		/// permission kind until it is switched off.
		/// </summary>
		public bool CollectMailEnabledSecurityGroupsPermissions
		{
			get => collectMailEnabledSecurityGroups;
			set => collectMailEnabledSecurityGroups = value;
		}

		private bool collectDistributionGroups = true;
		public bool CollectDistributionGroupsPermissions
		{
			get => collectDistributionGroups;
			set => collectDistributionGroups = value;
		}

		private bool collectDynamicDistributionGroups = true;
		public bool CollectDynamicDistributionGroupsPermissions
		{
			get => collectDynamicDistributionGroups;
			set => collectDynamicDistributionGroups = value;
		}

		private bool collectGroupMailboxes = true;
		public bool CollectGroupMailboxesPermissions
		{
			get => collectGroupMailboxes;
			set => collectGroupMailboxes = value;
		}

		private bool collectSendAs = true;
		public bool CollectSendAsPermissions
		{
			get => collectSendAs;
			set => collectSendAs = value;
		}

		/// <summary>
		/// Gets or sets the flag that indicates how SendAs permissions have to be collected:
		/// "true" - as a single query Get-RecipientPermission for all users,
		/// "false" - with a separate query for each user from the collecting scope.
		/// The true value is set by default.
		/// </summary>
		private bool tryGetSendAsBySingleQuery = true;
		/// <summary>
		/// True by default. When true, SendAs permissions are read by one Get-RecipientPermission
		/// query for all users, and when false by one query per user in scope.
		/// </summary>
		public bool TryGetSendAsBySingleQuery
		{
			get => tryGetSendAsBySingleQuery;
			set => tryGetSendAsBySingleQuery = value;
		}

		private bool collectBehalf = true;
		public bool CollectBehalfPermissions
		{
			get => collectBehalf;
			set => collectBehalf = value;
		}

		private bool collectSecurityDescriptor = true;
		public bool CollectSecurityDescriptorPermissions
		{
			get => collectSecurityDescriptor;
			set => collectSecurityDescriptor = value;
		}

		private bool collectFolders = true;
		public bool CollectFoldersPermissions
		{
			get => collectFolders;
			set => collectFolders = value;
		}

		/// <summary>
		/// Gets or sets the Graph API version in requests.
		/// </summary>
		private GraphApiVersion msGraphApiVersion = GraphApiVersion.MsGraphBeta;
		/// <summary>
		/// Defaults to the beta Graph API version rather than a stable one.
		/// </summary>
		public GraphApiVersion MsGraphApiVersion
		{
			get => msGraphApiVersion;
			set => msGraphApiVersion = value;
		}

		/// <summary>
		/// Left at its default of false, so membership is not collected by PowerShell unless the
		/// file enables it.
		/// </summary>
		private bool collectMembershipByPowershell;
		public bool CollectMembershipByPowershell
		{
			get => collectMembershipByPowershell;
			set => collectMembershipByPowershell = value;
		}

		/// <summary>
		/// Snapshots older than this many days are subject to retention. The default keeps seven
		/// days.
		/// </summary>
		private int permissionSnapshotsRetentionDays = 7;
		public int PermissionSnapshotsRetentionDays
		{
			get => permissionSnapshotsRetentionDays;
			set => permissionSnapshotsRetentionDays = value;
		}

		#endregion

		#region Memory Capacity

		/// <summary>
		/// Gets or sets the size of buffer for reading mailboxes in bytes.
		/// The default value was picked by measurements.
		/// </summary>
		private int mailboxReadingBufferSize = 2000;
		public int MailboxReadingBufferSize
		{
			get => mailboxReadingBufferSize;
			set => mailboxReadingBufferSize = value;
		}

		/// <summary>
		/// Gets or sets the size of buffer for collecting mailbox permissions.
		/// The default value was picked by measurements.
		/// </summary>
		private int mailboxPermissionsBatchSize = 200;
		public int MailboxPermissionsBatchSize
		{
			get => mailboxPermissionsBatchSize;
			set => mailboxPermissionsBatchSize = value;
		}

		/// <summary>
		/// Gets or sets the size of buffer for collecting mail folders.
		/// The default value was picked by measurements.
		/// </summary>
		private int mailFolderCollectingBufferSize = 2000;
		public int MailFolderCollectingBufferSize
		{
			get => mailFolderCollectingBufferSize;
			set => mailFolderCollectingBufferSize = value;
		}

		/// <summary>
		/// Gets or sets the size of buffer for collecting permissions for mail folders.
		/// The default value was picked by measurements.
		/// </summary>
		private int mailFolderPermissionsBatchSize = 200;
		public int MailFolderPermissionsBatchSize
		{
			get => mailFolderPermissionsBatchSize;
			set => mailFolderPermissionsBatchSize = value;
		}

		/// <summary>
		/// Gets or sets the size of buffer for storing security principals during collecting permissions.
		/// The default value was picked by measurements.
		/// </summary>
		private uint getSecurityPrincipalBatchSize = 95;
		/// <summary>
		/// Declared uint, so a negative value cannot be stored. A value of zero is still accepted
		/// here.
		/// </summary>
		public uint GetSecurityPrincipalBatchSize
		{
			get => getSecurityPrincipalBatchSize;
			set => getSecurityPrincipalBatchSize = value;
		}

		/// <summary>
		/// Gets or sets the size of buffer for storing recipients during collecting permissions.
		/// The default value was picked by measurements.
		/// </summary>
		private uint getRecipientBatchSize = 95;
		public uint GetRecipientBatchSize
		{
			get => getRecipientBatchSize;
			set => getRecipientBatchSize = value;
		}

		/// <summary>
		/// Gets or sets the size of buffer for storing permissions in cache during collecting permissions.
		/// The default value was picked by measurements.
		/// </summary>
		private uint permissionsCollectorCachesSize = 5000000;
		/// <summary>
		/// At five million the default is far larger than the other buffers. Being uint, it can be
		/// set up to about 4.29 billion.
		/// </summary>
		public uint PermissionsCollectorCachesSize
		{
			get => permissionsCollectorCachesSize;
			set => permissionsCollectorCachesSize = value;
		}

		private int readingBufferSizeForPsMembership = 1000;
		/// Gets or sets the size of buffer for reading data about membership using powershell
		/// The default value was picked by measurements.
		public int ReadingBufferSizeForPsMembership
		{
			get => readingBufferSizeForPsMembership;
			set => readingBufferSizeForPsMembership = value;
		}

		private int processingBufferSizeForPsMembership = 100;
		/// Gets or sets the size of buffer for processing data about membership using powershell
		/// The default value was picked by measurements.
		public int ProcessingSizeForPsMembership
		{
			get => processingBufferSizeForPsMembership;
			set => processingBufferSizeForPsMembership = value;
		}

		private int mailFolderCollectingBatchingSize = 20;
		/// Gets or sets the size of buffer for storing mail folders before getting folder permissions.
		/// The default value was picked by measurements.
		public int MailFolderCollectingBatchingSize
		{
			get => mailFolderCollectingBatchingSize;
			set => mailFolderCollectingBatchingSize = value;
		}

		private bool useBatchingInMembership = true;
		public bool UseBatchingInMembership
		{
			get => useBatchingInMembership;
			set => useBatchingInMembership = value;
		}

		/// <summary>
		/// The size of batching for requests in GroupMembershipCollector
		/// </summary>
		private int membershipBatchingSize = 20;
		public int MembershipBatchingSize
		{
			get => membershipBatchingSize;
			set => membershipBatchingSize = value;
		}

		/// <summary>
		/// Maximum amount of time (in milliseconds) to wait for arguments to fill up batch before processing it.
		/// </summary>
		private int membershipBatchWaitTimeMs = 500;

		public int MembershipBatchWaitTimeMs
		{
			get => membershipBatchWaitTimeMs;
			set => membershipBatchWaitTimeMs = value;
		}

		/// <summary>
		/// Excluded from XML because it is derived. Only MembershipBatchWaitTimeMs is persisted,
		/// for example 500 gives a wait of 00:00:00.5.
		/// </summary>
		[XmlIgnore]
		public TimeSpan MembershipBatchWaitTime => new TimeSpan(0, 0, 0, 0, MembershipBatchWaitTimeMs);


		private bool useBatchingInOffice365Membership = true;

		/// <summary>
		/// If true the batches will be used for Add-MsolGroupMember and Remove-MsolGroupMember commands.
		/// </summary>
		/// <remarks>
		/// This flag can be turned off just in case if after some release batches cause API failure or malfunctional behavior.
		/// </remarks>
		public bool UseBatchingInOffice365Membership
		{
			get => useBatchingInOffice365Membership;
			set => useBatchingInOffice365Membership = value;
		}

		/// <summary>
		/// Batch size for MsolGroup operations.
		/// </summary>
		/// <remarks>
		/// User group operations may be quite long sometimes especially if there are many members.
		/// So we prefer small batches for this operation to be able to handle BAD_REQUEST exceptions
		/// and cancel the operation.
		/// </remarks>
		private int office365MembershipBatchingSize = 20;
		/// <summary>
		/// Kept small, 20 by default, so that long group operations can handle bad requests and be
		/// cancelled between batches.
		/// </summary>
		public int Office365MembershipBatchingSize
		{
			get => office365MembershipBatchingSize;
			set => office365MembershipBatchingSize = value;
		}

		/// <summary>
		/// The number of days is assumed from context. The default is 30.
		/// </summary>
		private int applicationPasswordAge = 30;
		public int ApplicationPasswordAge
		{
			get => applicationPasswordAge;
			set => applicationPasswordAge = value;
		}

		/// <summary>
		/// A pipe-separated list of command names. Names appear both with and without a hyphen, for
		/// example Get-Mailbox and GetMailbox, so both spellings are matched as listed. Adding a
		/// command means appending it with a "|" separator.
		/// </summary>
		private string commandsToRetry = "Get-Mailbox|Get-MailboxFolder|Get-MailboxPermission|Get-ManagementRoleAssignment|GetMailContact|GetMailUser|GetMailbox|GetMailboxFolderPermission|GetRecipientPermission|GetMailboxFolderStatistics";
		public string CommandsToRetry
		{
			get => commandsToRetry;
			set => commandsToRetry = value;
		}

		private bool collectSerializationData;
		public bool CollectSerializationData
		{
			get => collectSerializationData;
			set => collectSerializationData = value;
		}

		private int usersBatchSize = 50;
		public int UsersBatchSize
		{
			get => usersBatchSize;
			set => usersBatchSize = value;
		}

		/// <summary>
		/// With the defaults, a 730-day certificate falls within the 45-day renewal window after
		/// about 685 days. RenewCertificateBeforeDays should stay below this value.
		/// </summary>
		private int certificateDurationDays = 730;
		public int CertificateDurationDays
		{
			get => certificateDurationDays;
			set => certificateDurationDays = value;
		}

		private int renewCertificateBeforeDays = 45;
		public int RenewCertificateBeforeDays
		{
			get => renewCertificateBeforeDays;
			set => renewCertificateBeforeDays = value;
		}

		#endregion

		#region // ToString()

		/// <summary>
		/// The output is a single line of name = value pairs, which makes it suitable for trace
		/// logging. A new property must be added here by hand to appear in that output.
		/// </summary>
		public override string ToString()
		{
			return
				$"CollectMailEnabledSecurityGroupsPermissions = {CollectMailEnabledSecurityGroupsPermissions} " +
				$"CollectDistributionGroupsPermissions = {CollectDistributionGroupsPermissions} " +
				$"CollectDynamicDistributionGroupsPermissions = {CollectDynamicDistributionGroupsPermissions} " +
				$"CollectGroupMailboxesPermissions = {CollectGroupMailboxesPermissions} " +
				$"CollectSendAsPermissions = {CollectSendAsPermissions} " +
				$"TryGetSendAsBySingleQuery = {TryGetSendAsBySingleQuery} " +
				$"CollectBehalfPermissions = {CollectBehalfPermissions} " +
				$"CollectSecurityDescriptorPermissions = {CollectSecurityDescriptorPermissions} " +
				$"CollectFoldersPermissions = {CollectFoldersPermissions} " +
				$"MsGraphApiVersion = {MsGraphApiVersion} " +
				$"CollectMembershipByPowershell = {CollectMembershipByPowershell} " +
				$"PermissionSnapshotsRetentionDays = {PermissionSnapshotsRetentionDays} " +
				$"MailboxReadingBufferSize = {MailboxReadingBufferSize} " +
				$"MailboxPermissionsBatchSize = {MailboxPermissionsBatchSize} " +
				$"MailFolderCollectingBufferSize = {MailFolderCollectingBufferSize} " +
				$"MailFolderPermissionsBatchSize = {MailFolderPermissionsBatchSize} " +
				$"GetSecurityPrincipalBatchSize = {GetSecurityPrincipalBatchSize} " +
				$"GetRecipientBatchSize = {GetRecipientBatchSize} " +
				$"PermissionsCollectorCachesSize = {PermissionsCollectorCachesSize} " +
				$"ReadingBufferSizeForPsMembership = {ReadingBufferSizeForPsMembership} " +
				$"ProcessingSizeForPsMembership = {ProcessingSizeForPsMembership} " +
				$"MailFolderCollectingBatchingSize = {MailFolderCollectingBatchingSize} " +
				$"UseBatchingInMembership = {UseBatchingInMembership} " +
				$"MembershipBatchingSize = {MembershipBatchingSize} " +
				$"MembershipBatchWaitTimeMs = {MembershipBatchWaitTimeMs} " +
				$"MembershipBatchWaitTime = {MembershipBatchWaitTime} " +
				$"UseBatchingInOffice365Membership = {UseBatchingInOffice365Membership} " +
				$"Office365MembershipBatchingSize = {Office365MembershipBatchingSize} " +
				$"ApplicationPasswordAge = {ApplicationPasswordAge} " +
				$"CollectSerializationData = {CollectSerializationData} " +
				$"CertificateDurationDays = {CertificateDurationDays} " +
				$"RenewCertificateBeforeDays = {RenewCertificateBeforeDays} " +
				$"UsersBatchSize = {UsersBatchSize}";
		}

		#endregion
	}

	#endregion

	#region class SettingsManager

	/// <summary>
	/// Loads and saves PermissionCollectionSettings.xml in the directory given to the constructor.
	/// Access goes through a synchronized storage keyed by name, backed by a storage that keeps
	/// backups.
	/// </summary>
	public class PermissionCollectionSettingsManager
	{
		private readonly string settingsFilePath;

		private readonly ISettingsStorage<PermissionCollectionSettings> settingsStorage =
			new SynchronizedSettingsFileStorage<PermissionCollectionSettings>(
				new SettingsFileBackupStorage<PermissionCollectionSettings>(),
				"PermissionCollectionSettingsManager");

		public PermissionCollectionSettingsManager( string directory )
		{
			// Only the file name is fixed. The caller's directory decides where settings live.
			settingsFilePath = Path.Combine( directory, "PermissionCollectionSettings.xml" );
		}

		public bool TryLoad( out PermissionCollectionSettings settings )
		{
			// The storage returns true only on a successful load, in which case the loaded
			// settings are returned unchanged.
			if (settingsStorage.TryLoad(settingsFilePath, out settings)) return true;
			
			// When loading fails, defaults are written back to disk so the next load finds a file.
			// The method still returns false, which tells the caller that defaults are in use.
			settings = new PermissionCollectionSettings();
			Save(settings);
			return false;
		}

		public void Save( PermissionCollectionSettings settings )
		{
			settingsStorage.Save(settingsFilePath, settings);
		}
	}

	#endregion
}
