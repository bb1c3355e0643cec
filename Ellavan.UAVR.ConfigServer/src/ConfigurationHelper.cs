/*
 * Reads the per-collector settings of the configuration server and turns them into plain settings
 * objects for the collection service. Every read goes through ConfigServerFactory.GetInstance()
 * and backslash-joined paths built from ConfigSettingsConstants, usually scoped by CollectorGuid.
 * The usual flow enumerates managed objects, resolves each one's configuration node, and then maps
 * it with GetServerConfiguration into a ServerConfiguration. GetComputers expands the object's
 * shared computer sources, each with a resolved account. Most mapping helpers dispose the node
 * they are given, so once a node is passed in, the callee owns it. ReleaseManagedObject removes
 * this collector's status records for an object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Configuration;
using ComputerCollectionManagement;
using ComputerCollectionManagement.Interfaces;
using Ellavan.AuditCore;
using Ellavan.UAVR.Common;
using Ellavan.UAVR.Common.EventLog;
using Ellavan.UAVR.ConfigurationModel;
using Ellavan.UAVR.ConfigServer.License;
using sessioninterfaces.ComputerCollectionTypes;
using UAVR.Common;
using ApplicationFilterConfiguration = Configuration.ApplicationFilterConfiguration;
using ApplicationFilterItem = Configuration.ApplicationFilterItem;
using ApplicationFilterList = Configuration.ApplicationFilterList;
using MailAddress = Configuration.MailAddress;
using MailConfiguration = Configuration.MailConfiguration;
using ServerConfiguration = Configuration.ServerConfiguration;
using SessionConfiguration = Ellavan.UAVR.Configuration.SessionConfiguration;
using UserFilterConfiguration = Configuration.UserFilterConfiguration;
using UserFilterEntry = Configuration.UserFilterEntry;
using VideoConfiguration = Configuration.VideoConfiguration;

namespace Ellavan.UAVR.ConfigServer
{
	/// <summary>
	/// Per-item read failures are sent to the logger, and in most cases also recorded through the
	/// log writer, so one bad entry does not stop the whole object from loading.
	/// </summary>
	public class ConfigurationHelper
	{

		private readonly ILogger _logger;
		private readonly ILogWriter _logWriter;

		public ConfigurationHelper(ILogger logger, ILogWriter logWriter)
		{
			// Falls back to no-op implementations so later members can log without null checks.
			_logger = logger ?? new EmptyLogger();
			_logWriter = logWriter ?? new EmptyLogWriter();
		}

		/// <summary>
		/// Retrieves license info.
		/// </summary>
		public static LicenseInfoNode GetLicense()
		{

			// Yields LicensePath\CollectorGuid, so each collector reads its own license entry.
			var laPath = string.Format(@"{0}\{1}", ConfigSettingsConstants.LicensePath, ConfigSettingsConstants.CollectorGuid);

			using (var licenseNode = ConfigServerFactory.GetInstance().RetrieveByPath(laPath))
			{
				return new LicenseInfoNode(licenseNode.GetChildByName("Info"));
			}

		}

		/// <summary>
		/// Retrieves SMTP settings.
		/// </summary>
		public SmtpSettings GetSmtpSettings()
		{
			// RetrieveByPath is used here with no existence check, unlike the common UAVR
			// settings, so a missing SMTP node is not created here.
			return new SmtpSettings(
				ConfigServerFactory.GetInstance().RetrieveByPath(
					string.Format(@"{0}\{1}", ConfigSettingsConstants.CommonSettingsPath, ConfigSettingsConstants.SmtpSettingsPath)));
		}

		/// <summary>
		/// Retrieves UAVR Common Configuration settings.
		/// </summary>
		public UavrCommonConfigurationSettings GetUavrCommonConfigurationSettings()
		{
			try
			{
				var config = ConfigServerFactory.GetInstance();
				// The IfExists variant returns null instead of failing, which allows the node to
				// be created on first use.
				var uavrCommonNode = config.RetrieveByPathIfExists(
					string.Format(@"{0}\{1}", ConfigSettingsConstants.CommonSettingsPath, ConfigSettingsConstants.UAVRCommonSettingsPath));

				// is the settings missing?
				if (uavrCommonNode == null)
				{
					// create
					var parent = ACNodeFactory.CreateNode(ConfigSettingsConstants.CommonSettingsPath.TrimEnd('\\'));
					// TrimEnd on the previous line stops a trailing backslash in
					// CommonSettingsPath from producing an empty path segment in the parent node.
					uavrCommonNode = parent.AddChild(ConfigSettingsConstants.UAVRCommonSettingsPath);
					// The new parent is stored before the settings object is built, so the node
					// exists on the server from the first call and later calls take the
					// existing-node branch.
					config.Store(parent);
				}

				return new UavrCommonConfigurationSettings(uavrCommonNode);
			}
			catch (Exception e)
			{
				// Hrx exceptions are wrapped in a new Exception whose message comes from
				// ConfigOpHelper.GetConfigurationOperationInfo(), with the Hrx kept as
				// InnerException.
				var hrx = e as Hrx;
				
				if (hrx != null)
					throw new Exception(ConfigOpHelper.GetConfigurationOperationInfo(), hrx);
				
				// Any other exception is rethrown with a bare throw, which keeps its original
				// stack trace.
				throw;
			}
		}

		/// <summary>
		/// Gets the audit archive settings from the server config.
		/// </summary>
		public AuditArchiveSettings GetAuditArchiveSettings()
		{
			try
			{
				return new AuditArchiveSettings(ConfigServerFactory.GetInstance().RetrieveByPath(
					string.Format(@"{0}\{1}", ConfigSettingsConstants.CommonSettingsPath, ConfigSettingsConstants.TriggeredReportLogArchiveSettingsPath)));
			}
			catch (Exception exception)
			{
				var e = exception as Hrx;
				if (e != null)
					throw new Exception(ConfigOpHelper.GetConfigurationOperationInfo(), e);
				throw;
			}
		}

		/// <summary>
		/// Gets the audit archive credentials from the server config.
		/// </summary>
		public AuditArchiveCredentials GetAuditArchiveCredentials()
		{
			try
			{
				// The credentials sit under LtsPath rather than CommonSettingsPath, unlike the
				// archive settings, but they get the same Hrx wrapping.
				return new AuditArchiveCredentials(ConfigServerFactory.GetInstance().RetrieveByPath(
					string.Format(@"{0}\{1}", ConfigSettingsConstants.LtsPath, ConfigSettingsConstants.TriggeredReportLogArchiveCredentialsPath)));
			}
			catch (Exception exception)
			{
				var e = exception as Hrx;
				if (e != null)
					throw new Exception(ConfigOpHelper.GetConfigurationOperationInfo(), e);
				throw;
			}
		}

		/// <summary>
		/// Gets the default account node from the common settings
		/// </summary>
		private AccountInfoNode GetDefaultAccountInfoNode()
		{
			return new AccountInfoNode(ConfigServerFactory.GetInstance().RetrieveByPath(
				string.Format(@"{0}\{1}", ConfigSettingsConstants.CommonSettingsPath, ConfigSettingsConstants.DefaultAccountDefinitionPath)));
		}

		/// <summary>
		/// Creates a secured account from the account node and disposes the node
		/// </summary>
		private SecuredAccount GetSecuredAccountFromAccountInfoNode(AccountInfoNode accountInfoNode)
		{
			// Takes ownership of the node: it is disposed once the user name and password have
			// been copied into the SecuredAccount.
			using (accountInfoNode)
				return new SecuredAccount(accountInfoNode.UserName, accountInfoNode.Password);
		}

		/// <summary>
		/// Gets the default account from the common settings
		/// </summary>
		public SecuredAccount GetDefaultAccount()
		{
			return GetSecuredAccountFromAccountInfoNode(GetDefaultAccountInfoNode());
		}

		/// <summary>
		/// Gets settings from the server config that relates to uavr meta information.
		/// </summary>
		public MetaStoreSettings GetMetaStoreSettings()
		{
			return new MetaStoreSettings(
				ConfigServerFactory.GetInstance().RetrieveByPath(ConfigSettingsConstants.MetaInformationPath));
		}

		/// <summary>
		/// Reads the connection account stored at ManagedObjectsPath\{guid}\ConnectionPathPart;
		/// GetComputerSources uses it as the default account for every source of that object.
		/// </summary>
		public SecuredAccount GetSecuredAccount(string managedObjectGuid)
		{
			var con = ConfigServerFactory.GetInstance();

			var node = con.RetrieveByPath(string.Format(ConfigSettingsConstants.ManagedObjectsPath + @"\{0}\" + ConfigSettingsConstants.ConnectionPathPart,
															managedObjectGuid));

			return GetSecuredAccountFromAccountInfoNode(new AccountInfoNode(node));
		}
		/// <summary>
		/// Gets configuration by ManagedObjectGuid (computer or OU guid)
		/// </summary>
		/// <param name="managedObjectGuid"></param>
		public UavrConfigurationNode GetConfigByManagedObjectGuid(string managedObjectGuid)
		{
			var configuration = ConfigServerFactory.GetInstance();
			using (var node = configuration.RetrieveByPath(string.Format(ConfigSettingsConstants.ManagedObjectsPath + @"\{0}", managedObjectGuid)))
			{
				// The display name comes from the managed-object node itself, not from the
				// configuration node, and is used later as the object name in filter error events.
				var dispayName = node.GetAttributeString(ADAttributeNames.Name);
				// The configuration node is not disposed here, because the returned
				// UavrConfigurationNode owns it; GetServerConfiguration disposes it after mapping.
				var config = configuration.RetrieveByPath(GetPathForConfiguration(managedObjectGuid));

				return new UavrConfigurationNode(config)
				{
					DisplayName = dispayName,
					Guid = node.Name
				};
			}
		}

		/// <summary>
		/// Collection counts as enabled only when the object's Enabled attribute is true and this
		/// collector's entry under AuditedSystem has IsUsed set; if either is false,
		/// GetServerConfiguration gets configurationEnabled = false.
		/// </summary>
		private bool IsCollected(IACNode computerNode)
		{
			using (var usedProxyNode = computerNode.GetChildByName(ConfigSettingsConstants.AuditedSystem))
			using (var isUsedProxyNode = usedProxyNode.GetChildByName(ConfigSettingsConstants.CollectorGuid))
				return computerNode.GetAttributeBool(ADAttributeNames.Enabled) &&
						isUsedProxyNode.GetAttributeBool(ConfigurationValueNames.IsUsed);
		}

		/// <summary>
		/// For a guid G this produces
		/// ManagedObjectsPath\G\AuditedSystemPathPart\CollectorGuid\ConfigurationPathPart.
		/// </summary>
		private string GetPathForConfiguration(string managedObjectGuid)
		{
			return string.Format(
				ConfigSettingsConstants.ManagedObjectsPath + @"\{0}\{1}\{2}\" + ConfigSettingsConstants.ConfigurationPathPart,
				managedObjectGuid, ConfigSettingsConstants.AuditedSystemPathPart, ConfigSettingsConstants.CollectorGuid);
		}

		/// <summary>
		/// Lazy iterator: nothing is read from the server until enumeration starts, and the
		/// ManagedObjectsPath node stays open until enumeration ends or the enumerator is disposed.
		/// </summary>
		public IEnumerable<IACNode> GetAllManagedObjectNodesWithUavr()
		{
			var configurationServer = ConfigServerFactory.GetInstance();
			using (var managedObjects = configurationServer.RetrieveByPath(ConfigSettingsConstants.ManagedObjectsPath))
			{
				foreach (var moNode in managedObjects.ChildrenDict.Values)
				{
					// Each yielded node is disposed when the caller moves to the next item, so a
					// caller must finish with a node, for example via GetServerConfiguration and
					// GetComputers, before advancing, and must not keep it after that.
					using (moNode)
					using (var node = moNode.GetChildByName(ConfigSettingsConstants.AuditedSystem))
					{
						// Objects with no child for this collector under AuditedSystem are
						// skipped, though they are still disposed.
						if (node.CheckIfNoChildWithName(ConfigSettingsConstants.CollectorGuid))
							continue;

						yield return moNode;
					}
				}
			}

		}

		public IEnumerable<IComputerSource2> GetComputers(IACNode managedObjectNode)
		{
			// ToList forces the lazy GetComputerSources to run while the AuditedSystem, collector
			// and SharedComputers nodes are still open. Without it, enumeration would start after
			// the using blocks had disposed them.
			using (var usedProxyNode = managedObjectNode.GetChildByName(ConfigSettingsConstants.AuditedSystem))
			using (var isUsedProxyNode = usedProxyNode.GetChildByName(ConfigSettingsConstants.CollectorGuid))
			using (var sourceGroupsNode = isUsedProxyNode.GetChildByName("SharedComputers"))
				return GetComputerSources(sourceGroupsNode, managedObjectNode.Name).ToList();
		}

		private IEnumerable<IComputerSource2> GetComputerSources(IACNode sourceGroupsNode, string managedObjectGuid)
		{
			// Resolved once per managed object; each shared source starts with this account and
			// replaces it only when its own Account child is not marked DefaultAccount.
			var defaultAccount = GetSecuredAccount(managedObjectGuid);

			foreach (var moNode in sourceGroupsNode.ChildrenDict.Values)
			{
				var monitoredObjectName = moNode.Name;
				// Reset for every child so an override set by one source does not carry over to
				// the next.
				var securedAccount = defaultAccount;
				var computerCollection2 = new List<DiscoverySharedObject>();
				using (moNode)
				{
					try
					{
						// May return null for an unsupported node type; the child is then skipped
						// but its account is still read.
						var sharedObject = GetDiscoverySharedObject(moNode);
						var accountInfoNode = new AccountInfoNode(moNode.GetChildByName("Account"));
						using (accountInfoNode)
							if (!accountInfoNode.DefaultAccount)
								securedAccount = GetSecuredAccountFromAccountInfoNode(accountInfoNode);

						if (sharedObject != null)
							computerCollection2.Add(sharedObject);
					}
					catch (Exception e)
					{
						_logger.Error("Failed to get computers", e);
						_logWriter.AppendRecord(EventsHelper.GetCommonErrorWithoutItemEvent(managedObjectGuid, ErrorIds.FailedToGetComputers));
					}
				}

				// The list holds at most one shared object, so each child contributes only the
				// computers enumerated from its own source, each paired with that child's account
				// and name.
				var computerSources = new ComputerCollectionEnumerator(computerCollection2);
				foreach (var computerSource in computerSources)
					yield return new ComputerSource2(computerSource, securedAccount, monitoredObjectName);

			}
		}

		private DiscoverySharedObject GetDiscoverySharedObject(IACNode sharedObject)
		{
			// The same platform entry from the default collection is given to every shared object
			// built here, whatever its type.
			var platform = PlatformCollection.DefaulCollection[4];

			if (sharedObject.GetNodeType().Equals("IPDiscovery"))
			{
				var computerName = sharedObject.GetAttributeString("ComputerName");
				return
					new DiscoverySharedObject(platform, new ComputerNameSource(computerName));
			}

			if (sharedObject.GetNodeType().Equals("IpRange"))
			{
				// GetIPRange disposes the node it gets, so a deep clone is passed and sharedObject
				// stays usable for the ExcludeRanges lookup below.
				var range = GetIPRange(sharedObject.CloneNode(true));
				var excludeRanges = new List<IPRange>();
				// When the ExcludeRanges child is absent, the exclusion list stays empty rather
				// than null.
				if (sharedObject.ChildrenDict.ContainsKey("ExcludeRanges"))
				{
					using (var excludeRangesNode = sharedObject.GetChildByName("ExcludeRanges"))
						excludeRanges =
							excludeRangesNode.ChildrenDict.Values
								.Select(GetIPRange)
								.ToList();
				}

				var source =
					new IPRangeSource
					{
						IncludeRange = range,
						ExcludeRanges = excludeRanges
					};

				return
					new DiscoverySharedObject(platform, source);

			}

			if (sharedObject.GetNodeType().Equals("AdContainer"))
			{
				var canonicalName = sharedObject.GetAttributeString("CanonicalName");
				var asynchronous = sharedObject.GetAttributeBool("Asynchronous");
				var pageSize = sharedObject.GetAttributeInt32("PageSize");
				var timeout = sharedObject.GetAttributeInt32("Timeout");
				var excludeContainers = sharedObject.GetAttributeMVString("ExcludeContainers");
				var computerType = sharedObject.GetAttributeInt32("ComputerType");

				// Timeout is stored in milliseconds, so 30000 becomes a 30-second TimeSpan;
				// ComputerType is cast from its stored integer without validation.
				var source = new ADContainerSource
				{
					CanonicalName = canonicalName,
					Asynchronous = asynchronous,
					PageSize = pageSize,
					Timeout = TimeSpan.FromMilliseconds(timeout),
					ExcludeContainers = excludeContainers.ToList(),
					ComputerType = (ComputerType)computerType
				};

				return
					new DiscoverySharedObject(platform, source);
			}

			// Any other node type is logged as a warning and null is returned, which the caller
			// treats as contributing no computers.
			_logger.Warning(string.Format("Unable to determine server type for SharedObject. SharedObject type {0} is not supported",
				sharedObject.GetNodeType()));
			return null;
		}

		/// <summary>
		/// Always disposes ipNode, even when parsing fails, so callers pass either a clone or a
		/// node they no longer need.
		/// </summary>
		private static IPRange GetIPRange(IACNode ipNode)
		{
			try
			{
				var ipRange = new IPRange();

				// IPAddress.Parse throws on a missing or malformed value; the exception propagates
				// to GetComputerSources, which logs it and skips that source.
				ipRange.StartIP = new IP(IPAddress.Parse(ipNode.GetAttributeString("StartIP")));
				ipRange.EndIP = new IP(IPAddress.Parse(ipNode.GetAttributeString("EndIP")));
				return ipRange;
			}
			finally
			{
				ipNode.Dispose();
			}
		}

		/// <summary>
		/// Both arguments are consumed: the configuration is disposed at the end and each of its
		/// sub-nodes is disposed by the helper that maps it. The managed-object node stays open for
		/// the caller.
		/// </summary>
		public ServerConfiguration GetServerConfiguration(UavrConfigurationNode managedObjectConfiguration, IACNode managedObjectNode)
		{
			var serverConfiguration = new ServerConfiguration();
			var collectionEnabled = IsCollected(managedObjectNode);
			serverConfiguration.configurationEnabled = collectionEnabled;
			serverConfiguration.sessionReportInterval = managedObjectConfiguration.SessionReportInterval;
			serverConfiguration.videoRetentionEnabled = managedObjectConfiguration.VideoRetentionEnabled;
			serverConfiguration.videoRetentionPeriodDays = managedObjectConfiguration.VideoRetentionPeriodDays;
			serverConfiguration.videoCfg = GetVideoConfiguration(managedObjectConfiguration.VideoConfiguration);
			serverConfiguration.appFilterCfg = GetApplicationFilter(managedObjectConfiguration.ApplicationFilterConfiguration, managedObjectConfiguration.DisplayName);
			// Mail settings are read from the managed-object node, not from the configuration node
			// like the other sections.
			serverConfiguration.mailCfg = GetMailConfiguration(managedObjectNode);
			serverConfiguration.sessionCfg = GetSessionConfiguration(managedObjectConfiguration.SessionConfiguration);
			serverConfiguration.userCfg = GetUserFilterConfiguration(managedObjectConfiguration.UserFilterConfiguration, managedObjectConfiguration.DisplayName);
			// Disposed only after every section has been copied. If a mapping helper throws first,
			// the configuration is not disposed here.
			managedObjectConfiguration.Dispose();
			return serverConfiguration;
		}

		/// <summary>
		/// The include and exclude flags are copied as stored; this method does not reconcile them
		/// with each other.
		/// </summary>
		private UserFilterConfiguration GetUserFilterConfiguration(UserFilterConfigurationNode userFilterConfigurationNode, string managedObjectName)
		{
			var result = new UserFilterConfiguration();
			result.useExcludeFilter = userFilterConfigurationNode.UseExcludeFilter;
			result.useIncludeFilter = userFilterConfigurationNode.UseIncludeFilter;
			result.includeFilter = GetFilterEntries(userFilterConfigurationNode.IncludeFilter, managedObjectName);
			result.excludeFilter = GetFilterEntries(userFilterConfigurationNode.ExcludeFilter, managedObjectName);
			userFilterConfigurationNode.Dispose();
			return result;
		}

		/// <summary>
		/// Despite the parameter name, this is used for both the include and exclude lists. An
		/// entry whose read throws is logged, recorded as FailedToGetFilterItem for the object, and
		/// left out of the result.
		/// </summary>
		private List<UserFilterEntry> GetFilterEntries(UserFilterEntries excludeFilterNode, string managedObjectName)
		{
			var result = new List<UserFilterEntry>();
			foreach (var userFilterEntryNode in excludeFilterNode)
				try
				{
					result.Add(new UserFilterEntry
					{
						accountName = userFilterEntryNode.AccountName,
						displayName = userFilterEntryNode.DisplayName,
						schemaType = userFilterEntryNode.SchemaType,
						sid = userFilterEntryNode.Sid
					});
					userFilterEntryNode.Dispose();
				}
				catch (Exception e)
				{
					_logger.Error("Failed to get filter item", e);
					_logWriter.AppendRecord(EventsHelper.GetCommonErrorWithoutItemEvent(managedObjectName, ErrorIds.FailedToGetFilterItem));
				}
			excludeFilterNode.Dispose();

			return result;
		}

		private SessionConfiguration GetSessionConfiguration(SessionConfigurationNode sessionConfigurationNode)
		{
			var result = new SessionConfiguration();
			// An omitted idle timeout is sent as 0; for example, IdleTimeout 30 with
			// OmitIdleTimeout true yields 0, and with it false yields 30.
			result.IdleTimeout = sessionConfigurationNode.OmitIdleTimeout ? 0 : sessionConfigurationNode.IdleTimeout;
			result.MaxSessionLength = sessionConfigurationNode.MaxSessionLength;
			result.NonVideoSessionLength = sessionConfigurationNode.NonVideoSessionLength;
			result.MinFreeSpace = sessionConfigurationNode.MinFreeSpace;

			result.PrivacyMessage = sessionConfigurationNode.PrivacyMessage;
			result.PrivacyMessageEnabled = sessionConfigurationNode.PrivacyMessageEnabled;
			result.UserStoragePath = sessionConfigurationNode.UserStoragePath;
			sessionConfigurationNode.Dispose();
			return result;
		}

		private MailConfiguration GetMailConfiguration(IACNode configurationNode)
		{
			// IsEnabled is always true here; whether collection is enabled is carried separately
			// by configurationEnabled.
			var mailConfiguration = new MailConfiguration
			{
				IsEnabled = true
			};
			using (
				var mailConfigurationNode =
					new MailConfigurationNode(
						configurationNode.GetChildByName("Report")))
			{
				mailConfiguration.ReportPeriod = mailConfigurationNode.ReportPeriod;
				mailConfiguration.ReportStartTime = mailConfigurationNode.ReportStartTime;
				mailConfiguration.AttachDetailsAsCSV = mailConfigurationNode.AttachDetailsAsCSV;
				mailConfiguration.CompressAttachments = mailConfigurationNode.CompressAttachments;
			}
			// A missing MailAddresses child yields an empty list, so MailAddresses is never null
			// for consumers.
			if (configurationNode.ChildrenDict.ContainsKey("MailAddresses"))
			{
				using (var mailAddress = new MailAddressList(configurationNode.GetChildByName("MailAddresses")))
				{
					mailConfiguration.MailAddresses = GetMailAddresses(mailAddress);
				}
			}
			else
			{
				mailConfiguration.MailAddresses = new List<MailAddress>();
			}
			return mailConfiguration;
		}

		private List<MailAddress> GetMailAddresses(MailAddressList mailAddressList)
		{
			var result = new List<MailAddress>();
			foreach (var mailAddressNode in mailAddressList)
			{
				try
				{
					result.Add(new MailAddress
					{
						Address = mailAddressNode.Address,
						Checked = mailAddressNode.Enabled
					});
				}
				catch (Exception e)
				{
					// Unlike the filter lists, a failed address is only logged as a warning and no
					// event record is written; the address is left out of the list.
					_logger.Warning("Failed to get mail addresses", e);
				}
				finally
				{
					// Each address node is disposed in finally, so bad entries are released too.
					mailAddressNode.Dispose();
				}
			}
			mailAddressList.Dispose();
			return result;
		}

		/// <summary>
		/// The exclude list is mapped before the include list; both use the object's display name
		/// in error events.
		/// </summary>
		private ApplicationFilterConfiguration GetApplicationFilter(ApplicationFilterConfigurationNode applicationFilterConfigurationNode, string displayName)
		{
			var result = new ApplicationFilterConfiguration();
			result.excludeList = GetApplicationFilterItemList(applicationFilterConfigurationNode.Exclude, displayName);
			result.includeList = GetApplicationFilterItemList(applicationFilterConfigurationNode.Include, displayName);

			applicationFilterConfigurationNode.Dispose();
			return result;
		}

		/// <summary>
		/// Handles both include and exclude nodes despite the parameter name, and disposes the node
		/// after copying Enabled and the app list.
		/// </summary>
		private ApplicationFilterList GetApplicationFilterItemList(ApplicationFilterListNode excludeNode,
			string managedObjectName)
		{
			var result = new ApplicationFilterList();
			result.enabled = excludeNode.Enabled;
			result.appList = GetApplicationFilterItems(excludeNode.AppList, managedObjectName);
			excludeNode.Dispose();
			return result;
		}

		private List<ApplicationFilterItem> GetApplicationFilterItems(ApplicationFiltersNode excludeAppListNode,
			string managedObjectName)
		{
			var result = new List<ApplicationFilterItem>();
			// A failing item is logged, recorded as FailedToGetFilterItem, and skipped, and its
			// node is still disposed in finally.
			foreach (var applicationFilterItemNode in excludeAppListNode)
				try
				{
					result.Add(
						new ApplicationFilterItem(applicationFilterItemNode.Application, applicationFilterItemNode.WindowName)
						);
				}
				catch (Exception e)
				{
					_logger.Error("Failed to get filter item", e);
					_logWriter.AppendRecord(EventsHelper.GetCommonErrorWithoutItemEvent(managedObjectName, ErrorIds.FailedToGetFilterItem));
				}
				finally
				{
					applicationFilterItemNode.Dispose();
				}
			excludeAppListNode.Dispose();
			return result;
		}

		/// <summary>
		/// A field-by-field copy into the transport type; the node is disposed afterwards, so the
		/// caller must not reuse it.
		/// </summary>
		private VideoConfiguration GetVideoConfiguration(VideoConfigurationNode videoConfigurationNode)
		{
			var videoConfiguration = new VideoConfiguration();

			videoConfiguration.recordingEnabled = videoConfigurationNode.RecordingEnabled;
			videoConfiguration.bitLoss = videoConfigurationNode.BitLoss;
			videoConfiguration.fps = videoConfigurationNode.Fps;
			videoConfiguration.grayscale = videoConfigurationNode.GrayScale;
			videoConfiguration.idlePeriod = videoConfigurationNode.IdlePeriod;
			videoConfiguration.keyframes = videoConfigurationNode.KeyFrames;

			videoConfigurationNode.Dispose();
			return videoConfiguration;
		}

		/// <summary>
		/// Deletes this collector's per-object status entries. Any failure is logged as a warning
		/// and swallowed, so the method never throws to its caller.
		/// </summary>
		public void ReleaseManagedObject(string guid)
		{
			try
			{
				var acs = ConfigServerFactory.GetInstance();

				// The format arguments are swapped on purpose, so the path is
				// ManagedObjectsDataCollectionStatus\CollectorGuid\guid.
				using (var oldRecord = acs.RetrieveByPathIfExists(string.Format(ConfigSettingsConstants.ManagedObjectsDataCollectionStatus + @"\{1}\{0}", guid, ConfigSettingsConstants.CollectorGuid)))
				if (oldRecord != null)
				{
					acs.DeleteByPath(oldRecord.Path);
				}

				// Works on the collector's monitored-items node and deletes only its child named
				// by guid. If either node is absent, nothing is deleted.
				using (var oldMonitoredItem = acs.RetrieveByPathIfExists(string.Format(ConfigSettingsConstants.MonitoredItemsStatusPath + @"\{0}",ConfigSettingsConstants.CollectorGuid)))
				if (oldMonitoredItem != null)
				{
					using (var record = oldMonitoredItem.CheckChildByName(guid))
                        if (record != null)
							acs.DeleteByPath(record.Path);
				}
			}
			catch (Exception e)
			{
				// Because the two deletions are independent calls, a failure in the second leaves
				// the first deletion in place.
				_logger.Warning(string.Format("Failed to release managed object with guid='{0}'", guid), new object[] { e });
			}
		}
	}
}
