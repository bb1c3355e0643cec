/*
 * Turns a tree of configuration nodes into typed settings objects for the collector: common
 * settings, one ContainerConfiguration for each managed object that has a node for the audited
 * system, and an ItemConfiguration for each scope item under that node. Values are read through
 * chains of optional child nodes, and a missing node or attribute falls back to the matching value
 * in the default configurations given to the constructor. The generic walkers
 * GetSitConfigurationNodeValue, GetAicConfigurationNodeValue and GetSitItemConfigurationNodeValue
 * find the right sub-node and call a reader, putting a default builder's output in place of a null
 * result. Node handles are mostly opened in using blocks and disposed as soon as their values are
 * read. The parameters object supplies the audited system id and the child node names that locate
 * each settings section.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.AuditCore;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Config.External;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using ManagedObjectNode2=Ellavan.Spa.Common.Core.Configurations.Nodes.ManagedObjectNode2;
using IManagedObjectNode=Ellavan.Spa.Common.Core.Configurations.Nodes.IManagedObjectNode;
using ICollectorItemNode=Ellavan.Spa.Common.Core.Configurations.Nodes.ICollectorItemNode;
using CollectorItemNode2=Ellavan.Spa.Common.Core.Configurations.Nodes.CollectorItemNode2;
using Root=Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root;
using AuditArchiveRoot=Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.AuditArchiveRoot;
using ManagedObjects=Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects;
using SpaCollectorSettingsNode=Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode;
using UsageStatisticsSettings=Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.UsageStatisticsSettings;

namespace Ellavan.Spa.Common.Sit.Config.Extractor
{
    internal partial class ConfigurationExtractor : IConfigurationExtractor
    {
        /// <summary>
        /// Optional factory for per-item external settings. GetExternalSettings calls Create with
        /// the managed object, the item key and the default external settings. When this is null,
        /// the null-conditional call in GetExternalSettings gives every item null external
        /// settings.
        /// </summary>
        private readonly IContextCreationPolicy<IExternalSettings, IManagedObjectNode, HostItemKey, IExternalSettings> m_ExternalSettingsPolicy;

        /// <summary>
        /// Fallback reporting database version. The three reporting-settings readers use it only
        /// when the collector meta-information has no reporting settings node. The constructor
        /// default is -1.
        /// </summary>
        private readonly int m_DatabaseVersion;

        /// <summary>
        /// Defaults for the common section. Each common reader starts from these values and
        /// replaces only what the configuration tree supplies. Risk assessment reading returns null
        /// whenever this object's RiskAssessmentConfiguration is null, whatever the tree contains.
        /// </summary>
        private readonly CommonConfiguration m_CommonConfiguration;

        /// <summary>
        /// Defaults for every container-level value: collect and AIC collect settings, timeouts,
        /// database settings, the enabled switches and the classification interval. Both the
        /// per-attribute fallbacks and the GetDefault builders copy from this object.
        /// </summary>
        private readonly ContainerConfiguration m_DefaultContainerConfiguration;

        /// <summary>
        /// Defaults for per-item values: resolve AD, collect, proxy, request, connection and
        /// certificate settings, the all-farm flag and the default external settings passed to the
        /// policy.
        /// </summary>
        private readonly ItemConfiguration m_DefaultItemConfiguration;

        /// <summary>
        /// Supplies the audited system id and the names of the SIT settings child nodes at
        /// collector, managed-object and item level. Every walk through the tree depends on these
        /// names.
        /// </summary>
        private readonly IConfigurationExtractorParameters m_Parameters;

        /// <summary>
        /// The three configuration objects pass through IfNullElseReturn before they are stored.
        /// The parameters and the external settings policy are stored as given. If versionNumber
        /// stays at -1, then -1 is reported as the database version whenever no meta-information
        /// reporting node exists.
        /// </summary>
        public ConfigurationExtractor( CommonConfiguration mod, ContainerConfiguration dcc, ItemConfiguration dic, IConfigurationExtractorParameters parameters, IContextCreationPolicy<IExternalSettings, IManagedObjectNode, HostItemKey, IExternalSettings> es = null, int versionNumber = -1)
        {
            m_CommonConfiguration = mod.IfNullElseReturn();
            m_DefaultContainerConfiguration = dcc.IfNullElseReturn();
            m_DefaultItemConfiguration = dic.IfNullElseReturn();
            m_Parameters = parameters;
            m_ExternalSettingsPolicy = es;
            m_DatabaseVersion = versionNumber;
        }

        /// <summary>
        /// Arguments are evaluated left to right, so lock status, certificates, timeouts, remote
        /// storage, risk assessment and usage statistics are read in that order. Several of these
        /// readers open the collector settings node for the audited system separately. An exception
        /// in any reader aborts the whole call, and no partial CommonConfiguration is returned.
        /// </summary>
        public CommonConfiguration GetCommonConfiguration( IConfigurationRootNode confStorageRootNode, IAuditArchiveRootNode auditArchiveStorage )
        {
            // Both roots go through IfNull before any reader touches them. The remote storage
            // reader dereferences both roots directly.
            confStorageRootNode.IfNull();
            auditArchiveStorage.IfNull();
            return new CommonConfiguration( GetLockStatus( confStorageRootNode ), GetCustomCertificates( confStorageRootNode ), GetTimeouts( confStorageRootNode ), GetRemoteStorageSettings( confStorageRootNode, auditArchiveStorage ), GetRiskAssessmentConfiguration( confStorageRootNode ), GetUsageStatisticsSettings(confStorageRootNode));
        }
        
        /// <summary>
        /// Returns the default certificate map merged with the certificates found under the
        /// collector's SIT settings, keyed by child node name. A child counts only when it has both
        /// the serial and the store name attribute, each of string type. Any other child is skipped
        /// without error.
        /// </summary>
        private Dictionary<string, CertLocation> GetCustomCertificates( IConfigurationRootNode configuration)
        {
            // Starts from the default map, which may be null. A dictionary is created lazily at
            // the first qualifying node, so the method can return null when there are no defaults
            // and no qualifying children.
            var result = m_CommonConfiguration.CustomCertificates;
            // There are three nested levels: collector settings, SIT settings and the custom
            // certificates node. If any one of them is missing, the method returns the defaults
            // unchanged.
            using (var collectorSettingsNode = configuration.GetCollectorSettingsNode( m_Parameters.AuditedSystemId ))
            {
                if (collectorSettingsNode != null)
                {
                    using (var collectorSitSettings = GetCollectorSitSettings( collectorSettingsNode ))
                    {
                        if (collectorSitSettings != null)
                        {
                            using (var rootCustomCertificatesNode = collectorSitSettings.CheckChildByName(SpaCollectorSettingsNode.SpaSitConfiguration.CustomCertificatesName))
                            {
                                if (rootCustomCertificatesNode != null)
                                {
                                    // The child list is taken outside the try block so that the
                                    // finally block can reach every child it returned, whether the
                                    // loop finishes or throws part way through.
                                    var customCertificateNodes = rootCustomCertificatesNode.GetChildNodes();
                                    try
                                    {
                                        foreach (var customCertificateNode in customCertificateNodes)
                                        {
                                            if (customCertificateNode != null)
                                            {
                                                var serialAttribute = customCertificateNode.CheckAttribute(SpaCollectorSettingsNode.SpaSitConfiguration.CustomCertificatesSerialName);
                                                // The value type is checked before GetString. A
                                                // serial stored with another type makes the node be
                                                // skipped rather than read as a string.
                                                if (serialAttribute != null && serialAttribute.ValueType == Ellavan.AuditCore.AttributeType.String)
                                                {
                                                    var serial = serialAttribute.GetString();
                                                    var storeNameAttribute = customCertificateNode.CheckAttribute(SpaCollectorSettingsNode.SpaSitConfiguration.CustomCertificatesStoreName);
                                                    if (storeNameAttribute != null && storeNameAttribute.ValueType == Ellavan.AuditCore.AttributeType.String)
                                                    {
                                                        var storeName = storeNameAttribute.GetString();
                                                        var certLocation = new CertLocation {Serial = serial, StoreName = storeName};
                                                        // The dictionary is created only once a node has
                                                        // yielded both strings, so a section whose children
                                                        // all lack one attribute returns the defaults
                                                        // unchanged, which may be null.
                                                        if (result == null)
                                                        {
                                                            result = new Dictionary<string, CertLocation>();
                                                        }
                                                        // A name that is already present, from the defaults
                                                        // or from an earlier child, is overwritten, so the
                                                        // last node with a given name wins. Example:
                                                        // defaults hold Main, and a child named Main carries
                                                        // a serial and a store name; the result keeps one
                                                        // Main entry, pointing at the child's values.
                                                        if (result.ContainsKey(customCertificateNode.Name))
                                                        {
                                                            result[customCertificateNode.Name] = certLocation;
                                                        }
                                                        else
                                                        {
                                                            result.Add(customCertificateNode.Name, certLocation);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        if (customCertificateNodes != null)
                                        {
                                            // One dispose action is built for each child, and the
                                            // set is handed to
                                            // Execute.AllThrowingAggregatedException. Because this
                                            // runs in the finally block, disposal happens on both
                                            // the normal path and the exception path.
                                            Execute.AllThrowingAggregatedException(customCertificateNodes.Select(node => new Action(((IDisposable)node).Dispose)));
                                        }
                                    }
                                }

                            }
                            
                        }
                    }
                }
            }
            // Returns the defaults, extended or overwritten by the qualifying children. The result
            // is null only when there were no defaults and nothing qualified.
            return result;
        }

        /// <summary>
        /// Reads the uploader lock status from the collector's SIT settings node. If the collector
        /// settings node or the SIT settings node is missing, the default DbUploaderLockStatus is
        /// returned.
        /// </summary>
        private LockStatus GetLockStatus( IConfigurationRootNode configuration)
        {
            using (var collectorSettingsNode = configuration.GetCollectorSettingsNode( m_Parameters.AuditedSystemId ))
            {
                if (collectorSettingsNode != null)
                {
                    using (var collectorSitSettingsNode = GetCollectorSitSettings( collectorSettingsNode ))
                    {
                        if (collectorSitSettingsNode != null)
                        {
                            var lockStatus = collectorSitSettingsNode.CheckAttribute(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.DbUploaderLockStatusAttributeName);
                            // The attribute is read as Int32 without a type check and cast
                            // straight to LockStatus. C# enum casts do not validate, so a number
                            // with no matching member passes through as that raw value.
                            return lockStatus != null ? (LockStatus) lockStatus.GetInt32() : m_CommonConfiguration.DbUploaderLockStatus;
                        }
                        return m_CommonConfiguration.DbUploaderLockStatus;
                    }
                }
                return m_CommonConfiguration.DbUploaderLockStatus;
            }
        }

        /// <summary>
        /// Looks up the SIT settings child by the name held in the parameters. Callers treat a null
        /// result as meaning the section is absent.
        /// </summary>
        private IACNode GetCollectorSitSettings( IACNode collectorSettingsNode )
        {
            return collectorSettingsNode.CheckChildByName( m_Parameters.CollectorSitSettingsNodeName );
        }
        /// <summary>
        /// Reads five periods, stored in seconds, under the collector's Timeouts node. Each
        /// attribute overrides its default only if it is present and of type Int32; an attribute of
        /// another type is ignored. With no Timeouts node at any level, the default Timeouts object
        /// itself is returned instead of a new instance.
        /// </summary>
        private Timeouts GetTimeouts( IConfigurationRootNode configuration )
        {

            using (var collectorSettingsNode = configuration.GetCollectorSettingsNode( m_Parameters.AuditedSystemId ))
            {
                if (collectorSettingsNode != null)
                {
                    using (var collectorSitSettingsNode = GetCollectorSitSettings( collectorSettingsNode ))
                    {
                        if (collectorSitSettingsNode != null)
                        {
                            using (var timeoutsNode = collectorSitSettingsNode.CheckChildByName(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.TimeoutsName))
                            {
                                if (timeoutsNode != null)
                                {
                                    // Each period is seeded with its default, so a missing or
                                    // wrongly typed attribute keeps the default value in the new
                                    // Timeouts.
                                    var refreshPeriod = m_CommonConfiguration.Timeouts.RefreshPeriod;

                                    var refreshAttribute = timeoutsNode.CheckAttribute(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.TimeoutsRefreshName);
                                    if (refreshAttribute != null && refreshAttribute.ValueType == Ellavan.AuditCore.AttributeType.Int32)
                                    {
                                        // Stored in seconds: an attribute value of 300 becomes a
                                        // five-minute refresh period.
                                        refreshPeriod = TimeSpan.FromSeconds(refreshAttribute.GetInt32());
                                    }

                                    var cleanCachesPeriod = m_CommonConfiguration.Timeouts.CleanCachesPeriod;
                                    var cleanCachesPeriodAttr = timeoutsNode.CheckAttribute(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.TimeoutsCleanCachesName);
                                    if (cleanCachesPeriodAttr != null && cleanCachesPeriodAttr.ValueType == Ellavan.AuditCore.AttributeType.Int32)
                                    {
                                        cleanCachesPeriod = TimeSpan.FromSeconds(cleanCachesPeriodAttr.GetInt32());
                                    }

                                    var cleanLocalStoragePeriod = m_CommonConfiguration.Timeouts.CleanLocalStoragePeriod;
                                    var cleanLocalStoragePeriodAttr = timeoutsNode.CheckAttribute(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.TimeoutsCleanLocalStorageName);
                                    if (cleanLocalStoragePeriodAttr != null && cleanLocalStoragePeriodAttr.ValueType == Ellavan.AuditCore.AttributeType.Int32)
                                    {
                                        cleanLocalStoragePeriod = TimeSpan.FromSeconds(cleanLocalStoragePeriodAttr.GetInt32());
                                    }

                                    var cleanRemoteStoragePeriod = m_CommonConfiguration.Timeouts.CleanRemoteStoragePeriod;
                                    var cleanRemoteStoragePeriodAttr = timeoutsNode.CheckAttribute(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.TimeoutsCleanRemoteStorageName);
                                    if (cleanRemoteStoragePeriodAttr != null && cleanRemoteStoragePeriodAttr.ValueType == Ellavan.AuditCore.AttributeType.Int32)
                                    {
                                        cleanRemoteStoragePeriod = TimeSpan.FromSeconds(cleanRemoteStoragePeriodAttr.GetInt32());
                                    }

                                    var stopContainerTaskManagerTimeout = m_CommonConfiguration.Timeouts.StopContainerTaskManagerTimeout;
                                    var stopContainerTaskManagerAttr = timeoutsNode.CheckAttribute(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.TimeoutsStopContainerTaskManagerName);
                                    if (stopContainerTaskManagerAttr != null && stopContainerTaskManagerAttr.ValueType == Ellavan.AuditCore.AttributeType.Int32)
                                    {
                                        stopContainerTaskManagerTimeout = TimeSpan.FromSeconds(stopContainerTaskManagerAttr.GetInt32());
                                    }

                                    // Argument order must match the Timeouts constructor: refresh,
                                    // clean caches, clean local storage, clean remote storage,
                                    // then stop container task manager.
                                    return new Timeouts( refreshPeriod, cleanCachesPeriod, cleanLocalStoragePeriod, cleanRemoteStoragePeriod, stopContainerTaskManagerTimeout);
                                }
                            }
                        }
                    }
                }
            }
            return m_CommonConfiguration.Timeouts;
        }

        /// <summary>
        /// Builds remote storage settings from the common audit archive node. When a custom account
        /// is requested, the account comes from the audit archive root's active storage node.
        /// </summary>
        private RemoteStorageSettings GetRemoteStorageSettings( IConfigurationRootNode configuration, IAuditArchiveRootNode auditArchive )
        {
            // Neither the common settings node nor its audit archive child is null-checked, so
            // both must exist in the tree.
            using (var commonSettings = configuration.GetCommonSettingsNode())
            using (var commonSettingsNode = new CommonSettingsNode2( commonSettings, false ))
            using (var auditArchiveSettings = commonSettingsNode.GetAuditArchiveNode())
            {
                // Environment variables in the stored path are expanded. A path such as
                // %ProgramData%\Archive becomes the machine's real folder, and a variable that is
                // not defined stays as literal text.
                var path = Environment.ExpandEnvironmentVariables(auditArchiveSettings.GetAttributeString(Root.CommonSettings.AuditArchive.Path));
                var useCustomAccount = auditArchiveSettings.GetAttributeBool(Root.CommonSettings.AuditArchive.UseCustomAccount);
                Account account = null;
                // The account is built only when the flag is set and an active storage node
                // exists. A set flag with no active storage node still gives a null account, while
                // useCustomAccount stays true in the result.
                if (useCustomAccount)
                {
                    using (var activeStorageNode = auditArchive.GetActiveStorageNode())
                    {
                        if (activeStorageNode != null)
                        {
                            // User name and password come from the active storage node, and the
                            // account is always tagged as user credentials.
                            account = new Account(activeStorageNode.GetAttributeString(AuditArchiveRoot.LongTermStorage.ActiveStorage.Account), activeStorageNode.GetAttributeString(AuditArchiveRoot.LongTermStorage.ActiveStorage.Password), Account.Type.UserCredentials);
                        }
                    }
                }
                // Retention is passed on as the raw integer; no unit conversion happens here.
                var retention = auditArchiveSettings.GetAttributeInt32(Root.CommonSettings.AuditArchive.RetentionPeriodForAuditedData);
                return new RemoteStorageSettings(path, useCustomAccount, account, retention);
            }
        }

        /// <summary>
        /// Returns null when there is no default risk assessment configuration, whatever the tree
        /// contains. Otherwise a missing collector settings node, configuration node or risk
        /// assessment node each produces a copy of the defaults. Only a present risk assessment
        /// node is read, and only its proxy settings come from it.
        /// </summary>
        private RiskAssessmentConfiguration GetRiskAssessmentConfiguration( IConfigurationRootNode configurationRootNode)
        {
            RiskAssessmentConfiguration result;

            if (m_CommonConfiguration.RiskAssessmentConfiguration == null)
            {
                return null;
            }

            using (var collectorSettingsNode = configurationRootNode.GetCollectorSettingsNode(m_Parameters.AuditedSystemId))
            {
                if (collectorSettingsNode == null)
                {
                    result = GetDefaultRiskAssessmentConfiguration();
                }
                else
                {
                    // The CollectorSettingsNode2 wrapper exposes the configuration child. It is
                    // built with false, while the two inner wrappers below are built with true.
                    using (var collectorSettings = new CollectorSettingsNode2(collectorSettingsNode, false))
                    using (var configurationNode = collectorSettings.GetConfigurationNode())
                    {
                        if (configurationNode == null)
                        {
                            result = GetDefaultRiskAssessmentConfiguration();
                        }
                        else
                        {
                            using (var spaSitConfigurationNode = new SpaSitConfigurationNode2(configurationNode, true))
                            using (var riskAssessmentConfigurationNode = spaSitConfigurationNode.GetRiskAssessmentConfigurationNode())
                            {
                                if (riskAssessmentConfigurationNode == null)
                                {
                                    result = GetDefaultRiskAssessmentConfiguration();
                                }
                                else
                                {
                                    using (var raConfigNode = new RiskAssessmentConfigurationNode2(riskAssessmentConfigurationNode, true))
                                    {
                                        // Proxy settings are the only part read from the node.
                                        // They can be null when the defaults carry no proxy
                                        // settings.
                                        result = new RiskAssessmentConfiguration(GetRiskAssessmentProxySettings(raConfigNode));

                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when the defaults have no proxy settings. With a proxy node, each of the
        /// four integers falls back to its own default. A node that carries only
        /// FailedAttemptsCount set to 5 keeps the three default retry periods. Without a proxy
        /// node, the full default set is copied.
        /// </summary>
        private RiskAssessmentProxySettings GetRiskAssessmentProxySettings(IRiskAssessmentConfigurationNode raConfigurationNode)
        {
            if (m_CommonConfiguration.RiskAssessmentConfiguration.ProxySettings == null)
            {
                return null;
            }

            using (var proxyConfigurationNode = raConfigurationNode.GetProxyConfigurationNode())
            {
                if (proxyConfigurationNode != null)
                {
                    var failedAttemptsCount = proxyConfigurationNode.GetAttributeInt32(
                        SpaCollectorSettingsNode.SpaSitConfiguration.RiskAssessmentConfiguration.ProxyConfiguration.FailedAttemptsCount,
                         m_CommonConfiguration.RiskAssessmentConfiguration.ProxySettings.FailedAttemptsCount);
                    var retryPeriodOnFail = proxyConfigurationNode.GetAttributeInt32(SpaCollectorSettingsNode.SpaSitConfiguration.RiskAssessmentConfiguration.ProxyConfiguration.RetryPeriodOnFail,
                        m_CommonConfiguration.RiskAssessmentConfiguration.ProxySettings.RetryPeriodOnFail);
                    var retryPeriodOnBusy = proxyConfigurationNode.GetAttributeInt32(SpaCollectorSettingsNode.SpaSitConfiguration.RiskAssessmentConfiguration.ProxyConfiguration.RetryPeriodOnBusy,
                        m_CommonConfiguration.RiskAssessmentConfiguration.ProxySettings.RetryPeriodOnBusy);
                    var retryPeriodOnUnreachable = proxyConfigurationNode.GetAttributeInt32(SpaCollectorSettingsNode.SpaSitConfiguration.RiskAssessmentConfiguration.ProxyConfiguration.RetryPeriodOnUnreachable,
                        m_CommonConfiguration.RiskAssessmentConfiguration.ProxySettings.RetryPeriodOnUnreachable);
                    return new RiskAssessmentProxySettings(failedAttemptsCount, retryPeriodOnFail, retryPeriodOnBusy, retryPeriodOnUnreachable);
                }
                // Reached when the risk assessment node has no proxy child.
                return GetDefaultRiskAssessmentProxySettings();
            }
        }

        /// <summary>
        /// Copies the four default proxy values into new objects, so the result is a separate
        /// instance from the default configuration.
        /// </summary>
        private RiskAssessmentConfiguration GetDefaultRiskAssessmentConfiguration()
        {
            var result = new RiskAssessmentConfiguration(new RiskAssessmentProxySettings(
                m_CommonConfiguration.RiskAssessmentConfiguration.ProxySettings.FailedAttemptsCount,
                m_CommonConfiguration.RiskAssessmentConfiguration.ProxySettings.RetryPeriodOnFail,
                m_CommonConfiguration.RiskAssessmentConfiguration.ProxySettings.RetryPeriodOnBusy,
                m_CommonConfiguration.RiskAssessmentConfiguration.ProxySettings.RetryPeriodOnUnreachable));

            return result;
        }

        /// <summary>
        /// Public copy of the default proxy settings. These are the same values
        /// GetRiskAssessmentProxySettings falls back to when the proxy node is missing.
        /// </summary>
        public RiskAssessmentProxySettings GetDefaultRiskAssessmentProxySettings()
        {
            var result = new RiskAssessmentProxySettings(
                m_CommonConfiguration.RiskAssessmentConfiguration.ProxySettings.FailedAttemptsCount,
                m_CommonConfiguration.RiskAssessmentConfiguration.ProxySettings.RetryPeriodOnFail,
                m_CommonConfiguration.RiskAssessmentConfiguration.ProxySettings.RetryPeriodOnBusy,
                m_CommonConfiguration.RiskAssessmentConfiguration.ProxySettings.RetryPeriodOnUnreachable);

            return result;
        }

        /// <summary>
        /// Combines global usage statistics settings with the collector-specific send period. The
        /// enabled flag and the Teams metrics mask come from the global node. The period comes from
        /// the collector's usage statistics child and falls back to the default SendPeriod.
        /// </summary>
        private UsageStatisticsConfiguration GetUsageStatisticsSettings(IConfigurationRootNode confStorageRootNode)
        {
            using (var usageStatisticsSettingsNode = confStorageRootNode.GetUsageStatisticsSettingsNode())
            using (var collectorSettingsNode = confStorageRootNode.GetCollectorSettingsNode(m_Parameters.AuditedSystemId))
            using (var collectorSpaSettingsNode = collectorSettingsNode?.CheckChildByName(SpaCollectorSettingsNode.SpaUsageStatistics.Name))
            {
                // The global usage statistics node is not null-checked, unlike the two collector
                // nodes above.
                var enabled = usageStatisticsSettingsNode.GetAttributeBool(UsageStatisticsSettings.Enabled, false, this.m_CommonConfiguration.UsageStatisticsConfiguration.Enabled);
                // The metrics mask is stored as an unsigned 64-bit number and cast to the
                // TeamsMetrics enum, so combined flags survive as their bitwise OR. The default is
                // widened to ulong in the same way before it is used as the fallback.
                var enabledMetrics = (UsageStatisticsConfiguration.TeamsMetrics)usageStatisticsSettingsNode.GetAttributeUInt64(UsageStatisticsSettings.EnabledTeamsMetrics, (ulong)this.m_CommonConfiguration.UsageStatisticsConfiguration.EnabledTeamsMetrics);

                // Minutes are carried as int, so a fractional default is truncated. A default
                // SendPeriod of 90.5 minutes becomes 90, and the result is 90 minutes even when no
                // collector node exists.
                var periodInMinutes = collectorSpaSettingsNode == null 
                                          ? (int)this.m_CommonConfiguration.UsageStatisticsConfiguration.SendPeriod
                                                  .TotalMinutes
                                          : collectorSpaSettingsNode.GetAttributeInt32(
                                              SpaCollectorSettingsNode.SpaUsageStatistics.SendPeriodMinutes,
                                              false,
                                              (int)this.m_CommonConfiguration.UsageStatisticsConfiguration.SendPeriod.TotalMinutes );
                // The period is rebuilt from whole minutes, so a configured value of 60 gives
                // exactly one hour.
                var sendPeriod = TimeSpan.FromMinutes(periodInMinutes);


                return new UsageStatisticsConfiguration(enabled, sendPeriod, enabledMetrics);
            }
        }

        /// <summary>
        /// Builds one ContainerConfiguration for each managed object whose node has an
        /// AuditedSystems child containing a child named after the audited system id; other managed
        /// objects are skipped. The key is the managed object name parsed as a Guid, so a name that
        /// is not a Guid string throws FormatException. Two containers that yield the same Guid
        /// make Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<Guid, ContainerConfiguration> GetContainerConfiguration( IConfigurationRootNode configuration)
        {
            configuration.IfNull();
            var nodes = new Dictionary<Guid, ContainerConfiguration>();
            foreach (var containerNode in configuration.GetManagedObjectNodes())
            {
                // The managed object root, common settings and collector meta-information nodes
                // are reopened and disposed for each container instead of once for the loop.
                using (var managedObjectRootNode = configuration.GetManagedObjectRootNode())
                using (var systemNode = containerNode.CheckChildByName(global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.Name)?.CheckChildByName(m_Parameters.AuditedSystemId))
                {
                    if (systemNode != null)
                    {
                        using (var mo = new ManagedObjectNode2(containerNode, false))
                        {
                            // The display name comes from the node's Name attribute. The
                            // dictionary key and the configuration's identifier come from
                            // ManagedObjectName on the wrapper.
                            var managedObjectName = containerNode.GetAttributeString(ManagedObjects.Item.Name);

                            using (var commonSettingsNode = configuration.GetCommonSettingsNode())
                            using (var commonSettings = new CommonSettingsNode2(commonSettingsNode, false))
                            using (var collectorMetaInformationNode = configuration.GetCollectorMetaInformationNode(m_Parameters.AuditedSystemId))
                            using (var collectorMetaInformation = new CollectorMetaInformationNode2(collectorMetaInformationNode, false))
                            nodes.Add( new Guid(mo.ManagedObjectName)
                                      , GetContainerConfiguration( managedObjectName, mo, managedObjectRootNode, systemNode, commonSettings, collectorMetaInformation ) );
                        }
                    }
                }
            }
            return nodes;
        }

        /// <summary>
        /// Public entry for AIC reporting settings without a container. It opens the managed object
        /// root, common settings and meta-information nodes and passes them to the private
        /// overload. That overload reads the AIC database name from the managed object root node.
        /// </summary>
        public ReportingSettings GetAicReportingSettings( IConfigurationRootNode configuration)
        {
            using (var roos = configuration.GetManagedObjectRootNode())
            using (var commonSettingsNode = configuration.GetCommonSettingsNode())
            using (var commonSettings = new CommonSettingsNode2( commonSettingsNode, false ))
            using (var collectorMetaInformationNode = configuration.GetCollectorMetaInformationNode(m_Parameters.AuditedSystemId))
            using (var collectorMetaInformation = new CollectorMetaInformationNode2(collectorMetaInformationNode, false))
            {
                return GetAicReportingSettings( roos, commonSettings, collectorMetaInformation );
            }
        }

        /// <summary>
        /// Assembles one container's configuration. Switches come from the audited system node, and
        /// reporting settings from the managed object node and the managed object root node. The
        /// grouped settings go through the SIT and AIC walkers with their default builders. Item
        /// configurations receive the collect period resolved here.
        /// </summary>
        private ContainerConfiguration GetContainerConfiguration( string containerName, IManagedObjectNode rootManagedObjectNode, IACNode managedObjectRootNode, IACNode systemNode, ICommonSettingsNode commonSettingsNode, ICollectorMetaInformationNode collectorMetaInformationNode)
        {
            // The value read from the audited system node's Enabled attribute becomes
            // p_isContainerEnabled.
            var costStateInTime = GetCostStateInTime(systemNode);
            var isAicEnabled = GetAicEnable(systemNode);
            var isSitReportingEnabled = GetSitReportingEnable( systemNode );
            // collectSettings cannot be null. The walker replaces a null reader result with
            // GetDefaultCollectSettings, which always constructs an object, so reading
            // collectSettings.Period below never meets a null.
            var collectSettings = GetSitConfigurationNodeValue(systemNode, GetCollectSettings, GetDefaultCollectSettings);
            // AIC collect settings follow the AIC node instead of the state-in-time reporting
            // node, with their own defaults.
            var collectAicSettings = GetAicConfigurationNodeValue(systemNode, GetCollectAicSettings, GetDefaultCollectAicSettings);
            var databaseSettings = GetSitConfigurationNodeValue(systemNode, GetDatabaseSettings, GetDefaultDatabaseSettings);
            // A method group passed as Func<ContainerTimeouts> binds to the parameterless
            // GetDefaultContainerTimeouts. It does not bind to the node-taking overload near the
            // end of the class.
            var timeouts = GetSitConfigurationNodeValue(systemNode, GetTimeouts, GetDefaultContainerTimeouts);
            // GetAicTimeouts never returns null, so once an AIC node exists the default builder
            // here is not reached.
            var aicTimeouts = GetAicConfigurationNodeValue(systemNode, GetAicTimeouts, GetDefaultAicContainerTimeouts);
            var reportingSettings = GetReportingSettings(rootManagedObjectNode, commonSettingsNode, collectorMetaInformationNode);
            // AIC reporting reads its database name from the managed object root node, not from
            // the audited system node.
            var aicReportingSettings = GetAicReportingSettings(managedObjectRootNode, commonSettingsNode, collectorMetaInformationNode);
            var classificationSettingsUpdateInterval = this.GetClassificationSettingsUpdateInterval(systemNode);
            // The named arguments route each value to its parameter. The item map is built last
            // and receives the already resolved collect period.
            var containerConfiguration = new ContainerConfiguration(rootManagedObjectNode.ManagedObjectName, containerName, p_isContainerEnabled: costStateInTime, p_sitReportingEnabled: isSitReportingEnabled, p_aicEnabled:isAicEnabled, p_collectSettings: collectSettings, p_collectAicSettings: collectAicSettings
                                                                    , p_databaseSettings: databaseSettings, p_timeoutsSettings: timeouts, p_reportingSettings: reportingSettings, p_aicReportingSettings: aicReportingSettings
                                                                    , p_aicTimeoutsSettings: aicTimeouts, p_classificationSettingsUpdateInterval: classificationSettingsUpdateInterval
                                                                    , p_itemConfigurationMap: GetItemConfiguration(rootManagedObjectNode, systemNode, collectSettings.Period ));
            return containerConfiguration;
        }

        /// <summary>
        /// Reads the classification update interval, stored in seconds, from the state-in-time
        /// reporting child of the container's SIT settings. For example, 3600 becomes one hour. A
        /// missing node at either level returns the container default.
        /// </summary>
        private TimeSpan GetClassificationSettingsUpdateInterval(IACNode containerRoot)
        {
            using (var sitContextSettingsNode = this.GetSitContextSettings(containerRoot))
            {
                if (sitContextSettingsNode != null)
                {
                    using (var spaContextSettingsNode = sitContextSettingsNode.CheckChildByName(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.Name))
                    {
                        if (spaContextSettingsNode != null)
                        {
                            return
                                spaContextSettingsNode.GetAttributeTimeSpan(
                                    Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode
                                        .SPAConfiguration.StateInTimeReporting
                                        .UpdateClassificationSettingsInterval,   this.m_DefaultContainerConfiguration.ClassificationSettingsUpdateInterval ,(i) => TimeSpan.FromSeconds(i));
                        }
                    }
                }
            }

            return this.m_DefaultContainerConfiguration.ClassificationSettingsUpdateInterval;
        }

        /// <summary>
        /// Reads the audited system node's Enabled attribute, with the container default as
        /// fallback. The result becomes the container's enabled flag.
        /// </summary>
        private bool GetCostStateInTime(IACNode node)
        {
            return node.GetAttributeBool(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.Enabled, m_DefaultContainerConfiguration.IsContainerEnabled);
        }

        /// <summary>
        /// Starts from the default and overrides it only when the collector wrapper finds a
        /// state-in-time reporting node. A node without the Enabled attribute also yields the
        /// default.
        /// </summary>
        private bool GetSitReportingEnable(IACNode node)
        {
            bool result = this.m_DefaultContainerConfiguration.SitReportingEnabled;
            // The wrapper is built with false around the caller's node.
            using (var spaCollectorNode = new Ellavan.Spa.Common.Core.Configurations.Nodes.CollectorNode2(node, false))
            using (var stateInTimeReportingNode = spaCollectorNode.GetStateInTimeReportingNode())
            {
                if (stateInTimeReportingNode != null)
                {
                    result = stateInTimeReportingNode.GetAttributeBool(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.StateInTimeReporting.Enabled, this.m_DefaultContainerConfiguration.SitReportingEnabled);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the AIC enable attribute from the audited system node, defaulting to the
        /// container's AicEnabled.
        /// </summary>
        private bool GetAicEnable(IACNode node)
        {
            var enabled = node.GetAttributeBool(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.AIC.Enable, m_DefaultContainerConfiguration.AicEnabled);
            return enabled;
        }

        /// <summary>
        /// Returns the AICDatabase attribute of the given node. When the attribute is missing, it
        /// returns the constant AIC database name instead.
        /// </summary>
        private string GetAICDatabase(IACNode cellNode)
        {
            return cellNode.GetAttributeString(Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects.AICDatabase, Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.AIC.DatabaseName);
        }

        /// <summary>
        /// Builds reporting settings for one managed object. The database name and the enabled flag
        /// always come from the managed object node, and the SQL server instance always comes from
        /// the common settings. UseDefault decides whether login, password and Windows
        /// authentication come from the common settings or from the managed object.
        /// </summary>
        private ReportingSettings GetReportingSettings( IManagedObjectNode managedObjectrootNode, ICommonSettingsNode commonSettingsRootNode, ICollectorMetaInformationNode metaInformationRootNode)
        {
            using(var ssettings = managedObjectrootNode.GetReportingSettingsNode())
            {
                // The managed object's reporting node is read without a null check, so it must
                // exist.
                var db = ssettings.GetAttributeString(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects.Item.ReportingSettings.Database);
                var enabled = ssettings.GetAttributeBool(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects.Item.ReportingSettings.Enabled);
                // UseDefault defaults to true, so a managed object with no such attribute takes
                // its credentials from the common settings.
                if (ssettings.GetAttributeBool(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects.Item.ReportingSettings.UseDefault, true))
                {
                    using (var commSettings = commonSettingsRootNode.GetReportingSettingsNode())
                    {
                        var server = commSettings.GetAttributeString(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CommonSettings.ReportingSettings.SqlServerInstance);
                        var reportLogin = commSettings.GetAttributeString(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CommonSettings.ReportingSettings.UserName);
                        var reportPassword = commSettings.GetAttributeString(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CommonSettings.ReportingSettings.Password);
                        var windowsAuthentication = commSettings.GetAttributeBool(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CommonSettings.ReportingSettings.WindowsAuthentication);
                        using (var reportingSettings = metaInformationRootNode.GetReportingSettingsNode())
                        {
                            // The database version comes from the collector meta-information when
                            // that node exists. Otherwise it comes from the constructor's version
                            // number, which is -1 unless given.
                            var databaseVersion = reportingSettings != null
                                                      ? reportingSettings.GetAttributeInt32(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.MetaInformation.Collectors.Item.ReportingSettings.DatabaseVersion)
                                                      : this.m_DatabaseVersion;
                            // Constructor order: enabled, Windows authentication, login, database,
                            // server, password, version. The same order is used in the other two
                            // reporting readers.
                            return new ReportingSettings(enabled, windowsAuthentication, reportLogin, db, server, reportPassword, databaseVersion);
                        }
                    }

                }
                // Reached only when UseDefault is false. Login, password and Windows
                // authentication are taken from the managed object's own reporting node, but the
                // server still comes from the common settings.
                using (var commSettings = commonSettingsRootNode.GetReportingSettingsNode())
                {
                    var server = commSettings.GetAttributeString(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CommonSettings.ReportingSettings.SqlServerInstance);
                    var reportLogin = ssettings.GetAttributeString(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects.Item.ReportingSettings.UserName);
                    var reportPassword = ssettings.GetAttributeString(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects.Item.ReportingSettings.Password);
                    var windowsAuthentication = ssettings.GetAttributeBool(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects.Item.ReportingSettings.WindowsAuthentication);
                    using (var reportingSettings = metaInformationRootNode.GetReportingSettingsNode())
                    {
                        var databaseVersion = reportingSettings != null
                                                  ? reportingSettings.GetAttributeInt32(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.MetaInformation.Collectors.Item.ReportingSettings.DatabaseVersion)
                                                  : this.m_DatabaseVersion;
                        return new ReportingSettings(enabled, windowsAuthentication, reportLogin, db, server, reportPassword, databaseVersion);
                    }
                }
            }
        }

        /// <summary>
        /// Builds AIC reporting settings. Only the database name comes from the given node;
        /// enabled, server, credentials and Windows authentication all come from the common
        /// reporting settings. The enabled flag is read from the common node using the
        /// managed-object attribute name.
        /// </summary>
        private ReportingSettings GetAicReportingSettings(IACNode systemNode, ICommonSettingsNode commonSettingsRootNode, ICollectorMetaInformationNode metaInformationRootNode)
        {
            var db = GetAICDatabase(systemNode);
            using(var commSettings = commonSettingsRootNode.GetReportingSettingsNode())
            {
                var enabled = commSettings.GetAttributeBool(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects.Item.ReportingSettings.Enabled);
                var server = commSettings.GetAttributeString(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CommonSettings.ReportingSettings.SqlServerInstance);
                var reportLogin = commSettings.GetAttributeString(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CommonSettings.ReportingSettings.UserName);
                var reportPassword = commSettings.GetAttributeString(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CommonSettings.ReportingSettings.Password);
                var windowsAuthentication = commSettings.GetAttributeBool(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CommonSettings.ReportingSettings.WindowsAuthentication);
                using (var reportingSettings = metaInformationRootNode.GetReportingSettingsNode())
                {
                    var databaseVersion = reportingSettings != null
                                              ? reportingSettings.GetAttributeInt32(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.MetaInformation.Collectors.Item.ReportingSettings.DatabaseVersion)
                                              : this.m_DatabaseVersion;
                    return new ReportingSettings(enabled, windowsAuthentication, reportLogin, db, server, reportPassword, databaseVersion);
                }
            }
        }

        /// <summary>
        /// Returns null when the collect configuration node is absent; the walker then uses
        /// GetDefaultCollectSettings. Period and start are stored in minutes, so 1440 gives a daily
        /// period. Each value falls back to its own default.
        /// </summary>
        private CollectSettings GetCollectSettings( IManagedObjectSitReportingNode managedObjectSitReportingNode)
        {
            using (var sitCollectConfiguration = managedObjectSitReportingNode.GetCollectConfigurationNode())
            {
                if (sitCollectConfiguration != null)
                {
                    var period = sitCollectConfiguration.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.CollectConfiguration.Period,
                                                                              this.m_DefaultContainerConfiguration.CollectSettings.Period,
                                                                              (minutes) => TimeSpan.FromMinutes(minutes));

                    var startCollecting = sitCollectConfiguration.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.CollectConfiguration.StartCollecting,
                                                                                       this.m_DefaultContainerConfiguration.CollectSettings.StartCollection,
                                                                                       (minutes) => TimeSpan.FromMinutes(minutes));

                    return new CollectSettings(period, startCollecting);
                }
                return null;
            }
        }

        /// <summary>
        /// The parameter type is ICollectConfigurationNode, yet the method is passed where
        /// Func&lt;IManagedObjectSitReportingNode, T&gt; is expected. That compiles only because
        /// IManagedObjectSitReportingNode converts to ICollectConfigurationNode. AIC period and
        /// start are read in minutes, and the method returns null when the node is absent.
        /// </summary>
        private CollectSettings GetCollectAicSettings(ICollectConfigurationNode collectConfigurationNode)
        {
            using (var aicCollectConfiguration = collectConfigurationNode.GetCollectConfigurationNode())
            {
                if (aicCollectConfiguration != null)
                {
                    var period = aicCollectConfiguration.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.AIC.CollectConfiguration.Period,
                                                                              this.m_DefaultContainerConfiguration.CollectAicSettings.Period,
                                                                              (minutes) => TimeSpan.FromMinutes(minutes));

                    var startCollecting = aicCollectConfiguration.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.AIC.CollectConfiguration.StartCollecting,
                                                                                       this.m_DefaultContainerConfiguration.CollectAicSettings.StartCollection,
                                                                                       (minutes) => TimeSpan.FromMinutes(minutes));

                    return new CollectSettings(period, startCollecting);
                }
                return null;
            }
        }

        /// <summary>
        /// New copy of the default collect settings, used when the container has no state-in-time
        /// collect node.
        /// </summary>
        private CollectSettings GetDefaultCollectSettings()
        {
            var result = new CollectSettings(this.m_DefaultContainerConfiguration.CollectSettings.Period,
                                             this.m_DefaultContainerConfiguration.CollectSettings.StartCollection);

            return result;
        }

        /// <summary>
        /// New copy of the default AIC collect settings, used when no AIC collect node is found.
        /// </summary>
        private CollectSettings GetDefaultCollectAicSettings()
        {
            var result = new CollectSettings(
                this.m_DefaultContainerConfiguration.CollectAicSettings.Period,
                this.m_DefaultContainerConfiguration.CollectAicSettings.StartCollection);
            return result;
        }

        /// <summary>
        /// Copy of the default AIC timeouts in the order the AicContainerTimeouts constructor
        /// expects: snapshot retention, upload to database, removal from session, then clean.
        /// </summary>
        private AicContainerTimeouts GetDefaultAicContainerTimeouts()
        {
            var result = new AicContainerTimeouts(
                this.m_DefaultContainerConfiguration.AicTimeoutsSettings.AicSessionSnapshotRetentionPeriod,
                this.m_DefaultContainerConfiguration.AicTimeoutsSettings.UploadingAicSessionToDbPeriod,
                this.m_DefaultContainerConfiguration.AicTimeoutsSettings.RemoveFromAicSessionPeriod,
                this.m_DefaultContainerConfiguration.AicTimeoutsSettings.CleanAicPeriod);

            return result;
        }

        /// <summary>
        /// Always returns an object. Each of the four periods starts at its default and is
        /// replaced, in minutes, only when the timeout node exists and has the attribute. A node
        /// holding only RemoveFromAicSessionPeriod of 30 gives the defaults plus a 30-minute
        /// removal period.
        /// </summary>
        private AicContainerTimeouts GetAicTimeouts(IManagedObjectSitReportingNode managedObjectSitReportingNode)
        {
            var RemoveFromAicSessionPeriod = this.m_DefaultContainerConfiguration.AicTimeoutsSettings.RemoveFromAicSessionPeriod;
            var UploadingAicSessionToDbPeriod = this.m_DefaultContainerConfiguration.AicTimeoutsSettings.UploadingAicSessionToDbPeriod;
            var CleanAicPeriod = this.m_DefaultContainerConfiguration.AicTimeoutsSettings.CleanAicPeriod;
            var AicSessionSnapshotRetentionPeriod = this.m_DefaultContainerConfiguration.AicTimeoutsSettings.AicSessionSnapshotRetentionPeriod;

            using (var timeoutConfigurationNode = managedObjectSitReportingNode.GetTimeoutConfigurationNode())
            {
                if (timeoutConfigurationNode != null)
                {
                    // The four reads are independent, so their order here has no effect; only the
                    // constructor call below depends on order.
                    AicSessionSnapshotRetentionPeriod = timeoutConfigurationNode.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.AIC.TimeoutConfiguration.AicSessionSnapshotRetentionPeriod, this.m_DefaultContainerConfiguration.AicTimeoutsSettings.AicSessionSnapshotRetentionPeriod, (aicSessionSnaphotMins) => TimeSpan.FromMinutes(aicSessionSnaphotMins));
                    CleanAicPeriod = timeoutConfigurationNode.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.AIC.TimeoutConfiguration.CleanAicPeriod, this.m_DefaultContainerConfiguration.AicTimeoutsSettings.CleanAicPeriod, (cleanAicPeriodMins) => TimeSpan.FromMinutes(cleanAicPeriodMins));
                    UploadingAicSessionToDbPeriod = timeoutConfigurationNode.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.AIC.TimeoutConfiguration.UploadingAicSessionToDbPeriod, this.m_DefaultContainerConfiguration.AicTimeoutsSettings.UploadingAicSessionToDbPeriod, (uploadingAicSessionMins) => TimeSpan.FromMinutes(uploadingAicSessionMins));
                    RemoveFromAicSessionPeriod = timeoutConfigurationNode.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.AIC.TimeoutConfiguration.RemoveFromAicSessionPeriod, this.m_DefaultContainerConfiguration.AicTimeoutsSettings.RemoveFromAicSessionPeriod, (removeFromAicSessionMins) => TimeSpan.FromMinutes(removeFromAicSessionMins));
                }
            }


            // The variables are read in a different order from the one they are passed in. The
            // constructor wants snapshot retention, upload, removal, then clean, and this call
            // matches that order.
            var result = new AicContainerTimeouts(
                AicSessionSnapshotRetentionPeriod,
                UploadingAicSessionToDbPeriod,
                RemoveFromAicSessionPeriod,
                CleanAicPeriod);

            return result;
        }

        /// <summary>
        /// Copy of all ten default container timeouts, in the order ContainerTimeouts expects.
        /// </summary>
        private ContainerTimeouts GetDefaultContainerTimeouts()
        {
            var result = new ContainerTimeouts(
                this.m_DefaultContainerConfiguration.TimeoutsSettings.SynchronizationPeriod, 
                this.m_DefaultContainerConfiguration.TimeoutsSettings.CheckAvailableSnapshotsPeriod,
                this.m_DefaultContainerConfiguration.TimeoutsSettings.RemovingFromZeroSessionPeriod, 
                this.m_DefaultContainerConfiguration.TimeoutsSettings.CreatingHistoricalSessionsPeriod, 
                this.m_DefaultContainerConfiguration.TimeoutsSettings.UploadingZeroSessionToDbPeriod, 
                this.m_DefaultContainerConfiguration.TimeoutsSettings.UploadingToRemoteStoragePeriod, 
                this.m_DefaultContainerConfiguration.TimeoutsSettings.ClearRemoteSessionStoragePeriod,
                this.m_DefaultContainerConfiguration.TimeoutsSettings.ZeroSessionSnapshotRetentionPeriod, 
                this.m_DefaultContainerConfiguration.TimeoutsSettings.UploadingMetricsToAuditCorePeriod, 
                this.m_DefaultContainerConfiguration.TimeoutsSettings.CalculateSnapshotMetricsPeriod);

            return result;
        }
        /// <summary>
        /// Unlike GetAicTimeouts, this returns null when the timeout node is absent, so the walker
        /// supplies GetDefaultContainerTimeouts instead. With the node present, each of the ten
        /// periods is read in minutes and falls back to its own default.
        /// </summary>
        private ContainerTimeouts GetTimeouts(IManagedObjectSitReportingNode managedObjectSitReportingNode)
        {
           
            TimeSpan synchronizationPeriod = this.m_DefaultContainerConfiguration.TimeoutsSettings.SynchronizationPeriod, checkAvailableSnapshotsPeriod = this.m_DefaultContainerConfiguration.TimeoutsSettings.CheckAvailableSnapshotsPeriod, removingFromZeroSession = this.m_DefaultContainerConfiguration.TimeoutsSettings.RemovingFromZeroSessionPeriod, creatingHistoricalSessionsPeriod = this.m_DefaultContainerConfiguration.TimeoutsSettings.CreatingHistoricalSessionsPeriod, uploadingZeroSessionsToDbPeriod = this.m_DefaultContainerConfiguration.TimeoutsSettings.UploadingZeroSessionToDbPeriod, uploadingToRemoteStoragePeriod = this.m_DefaultContainerConfiguration.TimeoutsSettings.UploadingToRemoteStoragePeriod, 
                    clearRemoteSessionStoragePeriod = this.m_DefaultContainerConfiguration.TimeoutsSettings.ClearRemoteSessionStoragePeriod,
                    zeroSessionSnapshotRetentionPeriod = this.m_DefaultContainerConfiguration.TimeoutsSettings.ZeroSessionSnapshotRetentionPeriod, uploadingMetricsToAuditCorePeriod = this.m_DefaultContainerConfiguration.TimeoutsSettings.UploadingMetricsToAuditCorePeriod, calculateSnapshotMetricsPeriod = this.m_DefaultContainerConfiguration.TimeoutsSettings.CalculateSnapshotMetricsPeriod;
            ContainerTimeouts result;
            using (var timeoutConfigurationNode = managedObjectSitReportingNode.GetTimeoutConfigurationNode())
            {
                if (timeoutConfigurationNode != null)
                {
                    synchronizationPeriod = timeoutConfigurationNode.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.TimeoutConfiguration.SynchronizationPeriod, this.m_DefaultContainerConfiguration.TimeoutsSettings.SynchronizationPeriod, (minutes) => TimeSpan.FromMinutes(minutes));
                    checkAvailableSnapshotsPeriod = timeoutConfigurationNode.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.TimeoutConfiguration.CheckAvailableSnapshotsPeriod, this.m_DefaultContainerConfiguration.TimeoutsSettings.CheckAvailableSnapshotsPeriod, (minutes) => TimeSpan.FromMinutes(minutes));
                    removingFromZeroSession = timeoutConfigurationNode.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.TimeoutConfiguration.RemovingFromZeroSessionPeriod, this.m_DefaultContainerConfiguration.TimeoutsSettings.RemovingFromZeroSessionPeriod, (minutes) => TimeSpan.FromMinutes(minutes));
                    creatingHistoricalSessionsPeriod = timeoutConfigurationNode.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.TimeoutConfiguration.CreatingHistoricalSessionsPeriod, this.m_DefaultContainerConfiguration.TimeoutsSettings.CreatingHistoricalSessionsPeriod, (minutes) => TimeSpan.FromMinutes(minutes));
                    uploadingZeroSessionsToDbPeriod = timeoutConfigurationNode.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.TimeoutConfiguration.UploadingZeroSessionToDbPeriod, this.m_DefaultContainerConfiguration.TimeoutsSettings.UploadingZeroSessionToDbPeriod, (minutes) => TimeSpan.FromMinutes(minutes));
                    uploadingToRemoteStoragePeriod = timeoutConfigurationNode.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.TimeoutConfiguration.UploadingToRemoteStoragePeriod, this.m_DefaultContainerConfiguration.TimeoutsSettings.UploadingToRemoteStoragePeriod, (minutes) => TimeSpan.FromMinutes(minutes));
                    // Maps the attribute named ClearRemoteStoragePeriod onto the
                    // ClearRemoteSessionStoragePeriod value and default.
                    clearRemoteSessionStoragePeriod = timeoutConfigurationNode.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.TimeoutConfiguration.ClearRemoteStoragePeriod, this.m_DefaultContainerConfiguration.TimeoutsSettings.ClearRemoteSessionStoragePeriod, (minutes) => TimeSpan.FromMinutes(minutes));
                    zeroSessionSnapshotRetentionPeriod = timeoutConfigurationNode.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.TimeoutConfiguration.ZeroSessionSnapshotRetentionPeriod, this.m_DefaultContainerConfiguration.TimeoutsSettings.ZeroSessionSnapshotRetentionPeriod, (minutes) => TimeSpan.FromMinutes(minutes));
                    uploadingMetricsToAuditCorePeriod = timeoutConfigurationNode.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.TimeoutConfiguration.UploadingMetricsToAuditCorePeriod, this.m_DefaultContainerConfiguration.TimeoutsSettings.UploadingMetricsToAuditCorePeriod, (minutes) => TimeSpan.FromMinutes(minutes));
                    calculateSnapshotMetricsPeriod = timeoutConfigurationNode.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.TimeoutConfiguration.CalculateSnapshotMetricsPeriod, this.m_DefaultContainerConfiguration.TimeoutsSettings.CalculateSnapshotMetricsPeriod, (minutes) => TimeSpan.FromMinutes(minutes));
                    // Argument order must match the constructor: synchronization, check snapshots,
                    // remove from zero session, historical sessions, upload zero session, upload
                    // to remote storage, clear remote storage, zero session retention, upload
                    // metrics, calculate metrics.
                    result = new ContainerTimeouts(synchronizationPeriod, checkAvailableSnapshotsPeriod,
                             removingFromZeroSession, creatingHistoricalSessionsPeriod, uploadingZeroSessionsToDbPeriod, uploadingToRemoteStoragePeriod, clearRemoteSessionStoragePeriod,
                             zeroSessionSnapshotRetentionPeriod, uploadingMetricsToAuditCorePeriod, calculateSnapshotMetricsPeriod);
                }
                else
                {
                    result = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Default database settings. The bulk import and deadlock retry sub-settings are built by
        /// their own default methods.
        /// </summary>
        private DatabaseSettings GetDefaultDatabaseSettings()
        {
            var result = new DatabaseSettings(
                this.m_DefaultContainerConfiguration.DatabaseSettings.HiddenObjectsMaxCount,
                this.m_DefaultContainerConfiguration.DatabaseSettings.HiddenSiteCollectionsCountDivisor,
                this.m_DefaultContainerConfiguration.DatabaseSettings.BulkInsertConstraintCheckMode,
                this.m_DefaultContainerConfiguration.DatabaseSettings.MaxDatabaseIdValue,
                this.m_DefaultContainerConfiguration.DatabaseSettings.ConnectionTimeout,
                this.m_DefaultContainerConfiguration.DatabaseSettings.OperationTimeout,
                this.m_DefaultContainerConfiguration.DatabaseSettings.OptimizeDatabasePeriod,
                this.m_DefaultContainerConfiguration.DatabaseSettings.ValidateDatabasePeriod,
                this.GetDefaultBulkImportSetting(),
                this.GetDefaultDeadLockRetrySettings());
            return result;
        }

        /// <summary>
        /// Returns null when there is no database configuration node. Otherwise six integers and
        /// two periods in minutes each fall back to their defaults. The wrapper below exposes the
        /// bulk import and deadlock retry children.
        /// </summary>
        private DatabaseSettings GetDatabaseSettings(IManagedObjectSitReportingNode managedObjectSitReportingNode)
        {
            using (var databaseConfigurationNode = managedObjectSitReportingNode.GetDatabaseConfigurationNode())
            {
                if (databaseConfigurationNode != null)
                {
                    var hiddenObjectsMaxCount = databaseConfigurationNode.GetAttributeInt32(
                            Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.HiddenObjectsMaxCount,
                            this.m_DefaultContainerConfiguration.DatabaseSettings.HiddenObjectsMaxCount);

                    var hiddenSiteCollectionsCountDivisor = databaseConfigurationNode.GetAttributeInt32(
                         Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.HiddenSiteCollectionsCountDivisor,
                         this.m_DefaultContainerConfiguration.DatabaseSettings.HiddenSiteCollectionsCountDivisor);

                    var bulkInsertConstraintCheckMode = databaseConfigurationNode.GetAttributeInt32(
                            Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.BulkInsertConstraintCheckMode,
                            this.m_DefaultContainerConfiguration.DatabaseSettings.BulkInsertConstraintCheckMode);

                    var maxDatabaseIdValue = databaseConfigurationNode.GetAttributeInt32(
                            Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.MaxDatabaseIdValue,
                            this.m_DefaultContainerConfiguration.DatabaseSettings.MaxDatabaseIdValue);

                    var connectionTimeout = databaseConfigurationNode.GetAttributeInt32(
                            Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.ConnectionTimeout,
                            this.m_DefaultContainerConfiguration.DatabaseSettings.ConnectionTimeout);

                    var operationTimeout = databaseConfigurationNode.GetAttributeInt32(
                            Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.OperationTimeout,
                            this.m_DefaultContainerConfiguration.DatabaseSettings.OperationTimeout);

                    // Stored in minutes: 10080 becomes a one-week optimization period.
                    var optimizeDatabasePeriod = databaseConfigurationNode.GetAttributeTimeSpan(
                            Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.OptimizeDatabasePeriod,
                            this.m_DefaultContainerConfiguration.DatabaseSettings.OptimizeDatabasePeriod,
                            (mins) => TimeSpan.FromMinutes(mins));

                    var validateDatabasePeriod = databaseConfigurationNode.GetAttributeTimeSpan(
                            Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.ValidateDatabasePeriod,
                            this.m_DefaultContainerConfiguration.DatabaseSettings.ValidateDatabasePeriod,
                            (mins) => TimeSpan.FromMinutes(mins));

                    // The node is wrapped with false so its bulk import and deadlock retry
                    // children can be looked up. Both sub-readers return null only when their
                    // defaults are null.
                    using (var sitDatabaseConfiguration = new Ellavan.Spa.Common.Core.Configurations.Nodes.DatabaseConfigurationNode2(databaseConfigurationNode, false))
                    {
                        var result = new DatabaseSettings(hiddenObjectsMaxCount, hiddenSiteCollectionsCountDivisor, bulkInsertConstraintCheckMode, maxDatabaseIdValue, connectionTimeout, operationTimeout, optimizeDatabasePeriod, validateDatabasePeriod, GetBulkImportSettings(sitDatabaseConfiguration), GetDeadLockRetrySettings(sitDatabaseConfiguration));
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Copy of the eight default bulk import values, in constructor order.
        /// </summary>
        private BulkImportSettings GetDefaultBulkImportSetting()
        {
            var result = new BulkImportSettings(
                this.m_DefaultContainerConfiguration.DatabaseSettings.BulkImportSettings.ConfSecurityAclMaxBulkSize,
                this.m_DefaultContainerConfiguration.DatabaseSettings.BulkImportSettings.ConfSecurityAclBulkCount,
                this.m_DefaultContainerConfiguration.DatabaseSettings.BulkImportSettings.ConfObjectsMaxBulkSize,
                this.m_DefaultContainerConfiguration.DatabaseSettings.BulkImportSettings.ConfObjectsBulkCount,
                this.m_DefaultContainerConfiguration.DatabaseSettings.BulkImportSettings.ConfSecurityObjectsBulkCount,
                this.m_DefaultContainerConfiguration.DatabaseSettings.BulkImportSettings.SubjectOnObjectBulkCount,
                this.m_DefaultContainerConfiguration.DatabaseSettings.BulkImportSettings.ConfSubjectMembershipBulkCount,
                this.m_DefaultContainerConfiguration.DatabaseSettings.BulkImportSettings.ConfObjectsRisksBulkCount);

            return result;
        }

        /// <summary>
        /// Combines the default zero-session and historical-session retry configurations. The
        /// zero-session part is null when its default is null.
        /// </summary>
        private DeadlockRetrySettings GetDefaultDeadLockRetrySettings()
        {
            var zeroSessionRetryConfiguration = GetDefaultZeroSessionRetryConfiguration();
            var historicalSessionRetryConfiguration = GetDefaultHistoricalSessionRetryConfiguration();

            var result = new DeadlockRetrySettings(zeroSessionRetryConfiguration, historicalSessionRetryConfiguration);

            return result;
        }

        /// <summary>
        /// Returns null when no default zero-session configuration exists. With a node, count and
        /// delay fall back separately, and delay is stored in seconds, so 5 gives five seconds.
        /// Without a node, the default is copied.
        /// </summary>
        private DeadlockRetryConfiguration GetZeroSessionRetryConfiguration(IACNode zeroSessionnode)
        {
            TimeSpan delay = default;
            if (this.m_DefaultContainerConfiguration.DatabaseSettings.DeadLockRetrySettings.ZeroSessionConfiguration == null)
            {
                return null;
            }
            if (zeroSessionnode != null)
            {
                var count = zeroSessionnode.GetAttributeInt32(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.DeadLockRetryConfiguration.ZeroSessionConfiguration.Count,
                                                              this.m_DefaultContainerConfiguration.DatabaseSettings
                                                                  .DeadLockRetrySettings.ZeroSessionConfiguration.Count);
                delay = zeroSessionnode.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.DeadLockRetryConfiguration.ZeroSessionConfiguration.Delay,
                                                             this.m_DefaultContainerConfiguration.DatabaseSettings
                                                                 .DeadLockRetrySettings.ZeroSessionConfiguration.Delay,
                    (seconds) => TimeSpan.FromSeconds(seconds));

                return new DeadlockRetryConfiguration(count, delay);
            }


            return GetDefaultZeroSessionRetryConfiguration();
        }

        /// <summary>
        /// Copies the default zero-session retry values, or returns null when there are none.
        /// </summary>
        private DeadlockRetryConfiguration GetDefaultZeroSessionRetryConfiguration()
        {
            var zeroSessionDefaults = this.m_DefaultContainerConfiguration.DatabaseSettings.DeadLockRetrySettings.ZeroSessionConfiguration;
            if (zeroSessionDefaults == null)
            {
                return null;
            }
            var result = new DeadlockRetryConfiguration(zeroSessionDefaults.Count, zeroSessionDefaults.Delay);
            return result;
        }

        /// <summary>
        /// Same rules as the zero-session reader, applied to the historical-session node and its
        /// defaults. Delay is in seconds here too.
        /// </summary>
        private DeadlockRetryConfiguration GetHistoricalSessionRetryConfiguration(IACNode historicalSessionNode)
        {
            TimeSpan delay = default;
            if (this.m_DefaultContainerConfiguration.DatabaseSettings.DeadLockRetrySettings.HistoricalSessionConfiguration == null)
            {
                return null;
            }
            if (historicalSessionNode != null)
            {
                var count = historicalSessionNode.GetAttributeInt32(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.DeadLockRetryConfiguration.HistoricalSessionConfiguration.Count,
                                                                    this.m_DefaultContainerConfiguration.DatabaseSettings.DeadLockRetrySettings.HistoricalSessionConfiguration.Count);
                delay = historicalSessionNode.GetAttributeTimeSpan(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.DeadLockRetryConfiguration.HistoricalSessionConfiguration.Delay,
                                                                   this.m_DefaultContainerConfiguration.DatabaseSettings.DeadLockRetrySettings.HistoricalSessionConfiguration.Delay,
                    (seconds) => TimeSpan.FromSeconds(seconds));
                return new DeadlockRetryConfiguration(count, delay);
            }

            return GetDefaultHistoricalSessionRetryConfiguration();
        }

        /// <summary>
        /// Copies the default historical-session retry count and delay.
        /// </summary>
        private DeadlockRetryConfiguration GetDefaultHistoricalSessionRetryConfiguration()
        {
            var result = new DeadlockRetryConfiguration(this.m_DefaultContainerConfiguration.DatabaseSettings.DeadLockRetrySettings.HistoricalSessionConfiguration.Count, this.m_DefaultContainerConfiguration.DatabaseSettings.DeadLockRetrySettings.HistoricalSessionConfiguration.Delay);
            return result;
        }

        /// <summary>
        /// Returns null when no default bulk import settings exist. Otherwise it reads eight
        /// integers from the bulk import node, each falling back to its default, or copies the
        /// defaults when the node is absent.
        /// </summary>
        private BulkImportSettings GetBulkImportSettings(IDatabaseConfigurationNode databaseConfigurationNode)
        {
            if (this.m_DefaultContainerConfiguration.DatabaseSettings.BulkImportSettings == null)
            {
                return null;
            }
            using (var bulkImportSettingsNode = databaseConfigurationNode.GetBulkImportConfigurationNode())
            {
                if (bulkImportSettingsNode != null)
                {
                    var confSecurityAclMaxBulkSize = bulkImportSettingsNode.GetAttributeInt32(
                    Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.BulkImportConfiguration.ConfSecurityAclMaxBulkSize,
                    this.m_DefaultContainerConfiguration.DatabaseSettings.BulkImportSettings.ConfSecurityAclMaxBulkSize);

                    var confSecurityAclBulkCount = bulkImportSettingsNode.GetAttributeInt32(
                           Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.BulkImportConfiguration.ConfSecurityAclBulkCount,
                           this.m_DefaultContainerConfiguration.DatabaseSettings.BulkImportSettings.ConfSecurityAclBulkCount);

                    var confObjectsMaxBulkSize = bulkImportSettingsNode.GetAttributeInt32(
                       Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.BulkImportConfiguration.ConfObjectsMaxBulkSize,
                       this.m_DefaultContainerConfiguration.DatabaseSettings.BulkImportSettings.ConfObjectsMaxBulkSize);

                    var confObjectsBulkCount = bulkImportSettingsNode.GetAttributeInt32(
                       Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.BulkImportConfiguration.ConfObjectsBulkCount,
                       this.m_DefaultContainerConfiguration.DatabaseSettings.BulkImportSettings.ConfObjectsBulkCount);

                    var confSecurityObjectsBulkCount = bulkImportSettingsNode.GetAttributeInt32(
                       Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.BulkImportConfiguration.ConfSecurityObjectsBulkCount,
                       this.m_DefaultContainerConfiguration.DatabaseSettings.BulkImportSettings.ConfSecurityObjectsBulkCount);

                    var subjectOnObjectBulkCount = bulkImportSettingsNode.GetAttributeInt32(
                       Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.BulkImportConfiguration.SubjectOnObjectBulkCount,
                       this.m_DefaultContainerConfiguration.DatabaseSettings.BulkImportSettings.SubjectOnObjectBulkCount);

                    var confSubjectMembershipBulkCount = bulkImportSettingsNode.GetAttributeInt32(
                       Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.BulkImportConfiguration.ConfSubjectMembershipBulkCount,
                       this.m_DefaultContainerConfiguration.DatabaseSettings.BulkImportSettings.ConfSubjectMembershipBulkCount);

                    var confObjectsRisksBulkCount = bulkImportSettingsNode.GetAttributeInt32(
                        Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.SPAConfiguration.StateInTimeReporting.DatabaseConfiguration.BulkImportConfiguration.ConfObjectsRisksBulkCount,
                        this.m_DefaultContainerConfiguration.DatabaseSettings.BulkImportSettings.ConfObjectsRisksBulkCount);

                    var result = new BulkImportSettings(confSecurityAclMaxBulkSize, confSecurityAclBulkCount, confObjectsMaxBulkSize, confObjectsBulkCount, confSecurityObjectsBulkCount, subjectOnObjectBulkCount, confSubjectMembershipBulkCount, confObjectsRisksBulkCount);
                    return result;
                }
            }

            return GetDefaultBulkImportSetting();
        }

        /// <summary>
        /// Returns null when no default deadlock retry settings exist. With a node, each session
        /// child is opened, read and disposed in turn. Without a node, the defaults are copied.
        /// </summary>
        private DeadlockRetrySettings GetDeadLockRetrySettings( IDatabaseConfigurationNode databaseConfigurationNode)
        {
            if (this.m_DefaultContainerConfiguration.DatabaseSettings.DeadLockRetrySettings == null)
            {
                return null;
            }
            using (var deadLockRetryConfigurationNode = databaseConfigurationNode.GetDeadLockRetryConfigurationNode())
            {
                if (deadLockRetryConfigurationNode != null)
                {
                    using (var deadLockRetryConfigurationNode2 = new Ellavan.Spa.Common.Core.Configurations.Nodes.DeadLockRetryConfigurationNode2(deadLockRetryConfigurationNode, false))
                    {
                        DeadlockRetryConfiguration zeroSessionConfiguration;
                        // A missing zero-session child reaches the reader as null, and the reader
                        // then copies the default.
                        using (var zeroSessionConfigurationNode = deadLockRetryConfigurationNode2.GetZeroSessionSettingsNode())
                        {
                            zeroSessionConfiguration = this.GetZeroSessionRetryConfiguration(zeroSessionConfigurationNode);
                        }

                        DeadlockRetryConfiguration historicalSessionRetryConfiguration;
                        // The historical child is opened only after the zero-session child is
                        // disposed, so at most one of them is open at a time.
                        using (var historicalSessionConfigurationNode = deadLockRetryConfigurationNode2.GetHistoricalSessionSettingsNode())
                        {
                            historicalSessionRetryConfiguration = this.GetHistoricalSessionRetryConfiguration(historicalSessionConfigurationNode);
                        }

                        var result = new DeadlockRetrySettings(zeroSessionConfiguration, historicalSessionRetryConfiguration);
                        return result;
                    }
                }
            }

            return GetDefaultDeadLockRetrySettings();
        }

        /// <summary>
        /// Walks from the container root to the managed-object SIT settings child, then to the SPA
        /// configuration wrapper and its state-in-time reporting node. It then calls the reader on
        /// a ManagedObjectSitReportingNode2. Any missing level, or a null reader result, yields
        /// getDefaultValue(), so callers get null only when the default builder returns null.
        /// </summary>
        private T GetSitConfigurationNodeValue<T>(IACNode containerRoot, Func<IManagedObjectSitReportingNode, T> getNodeValue, Func<T> getDefaultValue)
        {
            using (var sitContextSettingsNode = this.GetSitContextSettings(containerRoot))
            {
                if (sitContextSettingsNode != null)
                {
                    using (var sitConfigurationNode = new Ellavan.Spa.Common.Core.Configurations.Nodes.SpaConfigurationNode2(sitContextSettingsNode, false))
                    using (var sitManagedObjectConfigurationNode = sitConfigurationNode.GetStateInTimeReportingNode())
                    {
                        if (sitManagedObjectConfigurationNode != null)
                        {
                            using (var managedObjectConfigurationNode = new ManagedObjectSitReportingNode2(sitManagedObjectConfigurationNode, false))
                            {
                                var nodeValue = getNodeValue( managedObjectConfigurationNode );
                                // The reader's null means its section is missing. The default
                                // builder runs only in that case and never after a non-null
                                // result.
                                return nodeValue != null ? nodeValue : getDefaultValue();
                            }
                        }
                    }
                }
            }

            return getDefaultValue();
        }

        /// <summary>
        /// Same walk as GetSitConfigurationNodeValue, but it ends at the AIC node. That node is
        /// wrapped in ManagedObjectSitReportingNode2, so the same reader interface reads the AIC
        /// values.
        /// </summary>
        private T GetAicConfigurationNodeValue<T>(IACNode containerRoot, Func<IManagedObjectSitReportingNode, T> getNodeValue, Func<T> getDefaultValue)
        {
            using (var sitContextSettingsNode = this.GetSitContextSettings(containerRoot))
            {
                if (sitContextSettingsNode != null)
                {
                    using (var sitConfigurationNode = new Ellavan.Spa.Common.Core.Configurations.Nodes.SpaConfigurationNode2(sitContextSettingsNode, false))
                    using (var sitManagedObjectConfigurationNode = sitConfigurationNode.GetAicNode())
                    {
                        if (sitManagedObjectConfigurationNode != null)
                        {
                            using (var managedObjectConfigurationNode = new ManagedObjectSitReportingNode2(sitManagedObjectConfigurationNode, false))
                            {
                                var nodeValue = getNodeValue(managedObjectConfigurationNode);
                                return nodeValue != null ? nodeValue : getDefaultValue();
                            }
                        }
                    }
                }
            }

            return getDefaultValue();
        }

        /// <summary>
        /// Finds the managed-object SIT settings child by the configured name; returns null when it
        /// is absent.
        /// </summary>
        private IACNode GetSitContextSettings(IACNode collectorContainerCollectorNode)
        {
            return collectorContainerCollectorNode.CheckChildByName( m_Parameters.ManagedObjectSitSettingsNodeName);
        }

        /// <summary>
        /// Maps each item under the audited system node to its configuration. The key combines item
        /// id, container id and item value, so two items with equal keys make Dictionary.Add throw.
        /// Every item shares the container's collect period.
        /// </summary>
        private IDictionary<HostItemKey, ItemConfiguration> GetItemConfiguration(IManagedObjectNode mo, IACNode controlNode, TimeSpan collectPeriod)
        {
            var list = new Dictionary<HostItemKey, ItemConfiguration>();
            using (var controlNode1 = new Ellavan.Spa.Common.Core.Configurations.Nodes.CollectorNode2(controlNode, false))
            {
                foreach (var itemNode in controlNode1.GetItemNodes())
                {
                    // The item wrapper is built with true and disposed on each iteration. The raw
                    // item node is passed along as well, for attribute reads and for the item SIT
                    // settings walk.
                    using (var itemNode1 = new CollectorItemNode2(itemNode, true))
                    {
                        var itemCfgKey =
                            new HostItemKey
                            {
                                ItemId = itemNode1.ItemId,
                                ContainerId = mo.ManagedObjectName,
                                ItemValue = itemNode1.ItemValue
                            };
                        list.Add(itemCfgKey, GetItemConfiguration(itemCfgKey, mo, itemNode1, itemNode, collectPeriod ));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Builds one item's configuration. External settings are created once and passed to both
        /// the node reader and the default builder, so either path carries the same instance. Each
        /// grouped setting goes through the item SIT walker, which falls back to its default
        /// builder when the section is missing.
        /// </summary>
        public ItemConfiguration GetItemConfiguration(HostItemKey itemCfgKey, IManagedObjectNode mo, ICollectorItemNode itemNode, IACNode managedItemNode, TimeSpan collectPeriod)
        {
            // AuditAllFarm is read from the raw item node, with the item default as fallback.
            var isAllFarm =
                managedItemNode.GetAttributeBool(global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.AuditAllFarm,
                    m_DefaultItemConfiguration.AllFarm);

            // Credentials come from the item wrapper and not from the SIT sections, so no default
            // account exists; a missing account stays null.
            var account = GetAccount( itemNode );
            var resolveAdSettings = GetSitItemConfigurationNodeValue( managedItemNode, GetResolveAdSettings, GetDefaultResolveAdSettings );
            var externalSettings = GetExternalSettings( itemCfgKey, mo );
            // Lambdas are needed here because the readers take the extra externalSettings
            // argument, which the walker's delegates do not supply.
            var collectSettings = GetSitItemConfigurationNodeValue( managedItemNode, n => GetCollectSettings( n, externalSettings ), () => GetDefaultCollectSettings( externalSettings ) );
            var proxySettings = GetSitItemConfigurationNodeValue( managedItemNode, GetProxySettings, GetDefaultProxySettings );
            var requestSettings = GetSitItemConfigurationNodeValue( managedItemNode, GetRequestSettings, GetDefaultRequestSettings );
            // The connection reader also needs the managed object to find the native app info,
            // hence the lambda.
            var connectionSettings = GetSitItemConfigurationNodeValue( managedItemNode, n => GetConnectionSettings( n, mo ), GetDefaultConnectionSettings );
            var certificateSettings = GetSitItemConfigurationNodeValue( managedItemNode, GetCertificateSettings, GetDefaultCertificateSettings );
            return new ItemConfiguration( isAllFarm, itemCfgKey.ItemValue, account, collectPeriod, resolveAdSettings, collectSettings, proxySettings, requestSettings, connectionSettings, certificateSettings );
        }

        /// <summary>
        /// Picks credentials by type: user credentials come from the account info node, application
        /// credentials from the app account info node. Any other credentials type, or a node that
        /// is missing or of another node type, leaves the account null.
        /// </summary>
        private Account GetAccount(ICollectorItemNode itemNode)
        {
            Account account = null;
            var credentialsType = itemNode.GetCredentialsType();
            switch (credentialsType)
            {
                case CredentialsType.UserCredentials:
                    using (var accInfoNode = itemNode.GetAccountInfoNode())
                    {
                        // The node type must equal the expected account info type; a child of any
                        // other type yields no account.
                        if (accInfoNode != null && accInfoNode.NodeType != null &&
                            accInfoNode.NodeType.Equals(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.ScopeItems.Item.AccountInfo.Type))
                        {
                            var acnt = new Account( accInfoNode.GetAttributeString( global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.ScopeItems.Item.AccountInfo.UserName ), accInfoNode.GetAttributeString( global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.ScopeItems.Item.AccountInfo.Password ), Account.Type.UserCredentials );
                            account = acnt;
                        }
                    }

                    break;
                case CredentialsType.ApplicationCredentials:
                    using (var appAccInfoNode = itemNode.GetAppAccountInfoNode())
                    {
                        // Like the user branch, a missing app account info node leaves the
                        // account null.
                        if (appAccInfoNode != null && appAccInfoNode.NodeType != null && appAccInfoNode.NodeType.Equals(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.ScopeItems.Item.AppAccountInfo.Type))
                        {
                            account = new Account(appAccInfoNode.GetAttributeString(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.ScopeItems.Item.AppAccountInfo.AppID),
                                appAccInfoNode.GetAttributeString(global::Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.ScopeItems.Item.AppAccountInfo.AppSecret), Account.Type.ApplicationCredentials );
                        }
                    }

                    break;
            }

            return account;
        }

        /// <summary>
        /// Returns null without a resolve AD node, so the walker supplies the defaults. Otherwise
        /// each of the seven values falls back to its own item default.
        /// </summary>
        private ResolveAdSettings GetResolveAdSettings( IItemSitReportingNode itemNode)
        {
            using (var resolveAdNode = itemNode.GetResolveAdConfigurationNode())
            {
                if (resolveAdNode != null)
                {
                    var resolveOnAgent = resolveAdNode.GetAttributeBool(global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ResolveAdConfiguration.ResolveOnAgent,
                                                                        this.m_DefaultItemConfiguration.ResolveAdSettings.ResolveOnAgent);
                    var threadCount = resolveAdNode.GetAttributeInt32(global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ResolveAdConfiguration.ThreadCount,
                                                                      this.m_DefaultItemConfiguration.ResolveAdSettings.ThreadCount);
                    var rowLimit = resolveAdNode.GetAttributeInt32(global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ResolveAdConfiguration.RowLimit,
                                                                   this.m_DefaultItemConfiguration.ResolveAdSettings.RowLimit);
                    var resolveAdRetryTimeout = resolveAdNode.GetAttributeInt32(global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ResolveAdConfiguration.RetryTimeout,
                                                                                this.m_DefaultItemConfiguration.ResolveAdSettings.ResolveAdRetryTimeout);
                    var requestTimeout = resolveAdNode.GetAttributeInt32(global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ResolveAdConfiguration.RequestTimeout,
                                                                         this.m_DefaultItemConfiguration.ResolveAdSettings.RequestTimeout);
                    var minGapBeforeExpiration = resolveAdNode.GetAttributeInt32(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ResolveAdConfiguration.MinGapBeforeExpiration,
                        this.m_DefaultItemConfiguration.ResolveAdSettings.MinGapBeforeExpiration);
                    var simpleRequestTimeout =
                        resolveAdNode.GetAttributeInt32(
                            global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ResolveAdConfiguration.SimpleRequestTimeout,
                            this.m_DefaultItemConfiguration.ResolveAdSettings.SimpleRequestTimeout);
                    return new ResolveAdSettings(resolveOnAgent, threadCount, rowLimit, resolveAdRetryTimeout, requestTimeout, minGapBeforeExpiration, simpleRequestTimeout);
                }
            }
            return null;
        }

        /// <summary>
        /// Copy of the default resolve AD settings, in constructor order.
        /// </summary>
        private ResolveAdSettings GetDefaultResolveAdSettings()
        {
            var result = new ResolveAdSettings(this.m_DefaultItemConfiguration.ResolveAdSettings.ResolveOnAgent,
                                               this.m_DefaultItemConfiguration.ResolveAdSettings.ThreadCount,
                                               this.m_DefaultItemConfiguration.ResolveAdSettings.RowLimit,
                                               this.m_DefaultItemConfiguration.ResolveAdSettings.ResolveAdRetryTimeout,
                                               this.m_DefaultItemConfiguration.ResolveAdSettings.RequestTimeout,
                                               this.m_DefaultItemConfiguration.ResolveAdSettings.MinGapBeforeExpiration,
                                               this.m_DefaultItemConfiguration.ResolveAdSettings.SimpleRequestTimeout);
            return result;
        }

        /// <summary>
        /// Returns null without a collect node. The external settings passed in are attached
        /// unchanged, whichever values are read.
        /// </summary>
        private ItemCollectSettings GetCollectSettings(IItemSitReportingNode itemNode, IExternalSettings externalSettings)
        {
            using (var collectConfigurationNode = itemNode.GetCollectConfigurationNode())
            {
                if (collectConfigurationNode != null)
                {
                    var threadCount = collectConfigurationNode.GetAttributeInt32(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.CollectConfiguration.ThreadCount,
                        this.m_DefaultItemConfiguration.ItemCollectSettings.ThreadCount);
                    var collectListItems = collectConfigurationNode.GetAttributeBool(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.CollectConfiguration.CollectListItems,
                        this.m_DefaultItemConfiguration.ItemCollectSettings.CollectListItems);
                    var collectShareByLinkObjects = collectConfigurationNode.GetAttributeBool(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.CollectConfiguration.CollectSharedByLinkObjects,
                        this.m_DefaultItemConfiguration.ItemCollectSettings.CollectShareByLinkObjects);
                    var listItemQueryRowLimit = collectConfigurationNode.GetAttributeInt32(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.CollectConfiguration.ListItemQueryRowLimit,
                        this.m_DefaultItemConfiguration.ItemCollectSettings.ListItemQueryRowLimit);
                    // Site collection type is read as int and narrowed through byte. In C#'s
                    // default unchecked context a stored 257 becomes 1 before the enum cast, and
                    // the default takes the opposite path, from enum to byte to int.
                    var siteCollectionType =
                        collectConfigurationNode
                            .GetAttributeInt32(global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.CollectConfiguration.SiteCollectionType,
                                               (int) (byte) this.m_DefaultItemConfiguration.ItemCollectSettings.SiteCollectionType);
                    return new ItemCollectSettings( threadCount, collectListItems, collectShareByLinkObjects, listItemQueryRowLimit, (SiteCollectionType) (byte) siteCollectionType, externalSettings );
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the defaults have no external settings or when no policy was given.
        /// Otherwise the policy builds settings for this item from the managed object, the key and
        /// the defaults.
        /// </summary>
        private IExternalSettings GetExternalSettings(HostItemKey itemKey, IManagedObjectNode mo)
        {
            if (this.m_DefaultItemConfiguration.ItemCollectSettings.ExternalSettings == null)
            {
                return null;
            }

            var item = this.m_ExternalSettingsPolicy?.Create(mo, itemKey, this.m_DefaultItemConfiguration.ItemCollectSettings.ExternalSettings);
            return item;
        }

        /// <summary>
        /// The defaults plus the external settings the caller computed, so an item with no collect
        /// node still carries them.
        /// </summary>
        private ItemCollectSettings GetDefaultCollectSettings( IExternalSettings externalSettings)
        {
            var result = new ItemCollectSettings(this.m_DefaultItemConfiguration.ItemCollectSettings.ThreadCount, this.m_DefaultItemConfiguration.ItemCollectSettings.CollectListItems,
                                                 this.m_DefaultItemConfiguration.ItemCollectSettings.CollectShareByLinkObjects, this.m_DefaultItemConfiguration.ItemCollectSettings.ListItemQueryRowLimit,
                                                 this.m_DefaultItemConfiguration.ItemCollectSettings.SiteCollectionType, externalSettings);
            return result;
        }

        /// <summary>
        /// Returns null without a proxy node. Otherwise each of the three integers falls back to
        /// its item default.
        /// </summary>
        private ProxySettings GetProxySettings(IItemSitReportingNode itemNode)
        {
            using (var proxyConfigurationNode = itemNode.GetProxyConfigurationNode())
            {
                if (proxyConfigurationNode != null)
                {
                    var updateStatePeriod = proxyConfigurationNode.GetAttributeInt32(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ProxyConfiguration.UpdateStatePeriod,
                        this.m_DefaultItemConfiguration.ProxySettings.UpdateStatePeriod);
                    var updateStatePeriodOnFail = proxyConfigurationNode.GetAttributeInt32(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ProxyConfiguration.UpdateStatePeriodOnFail,
                        this.m_DefaultItemConfiguration.ProxySettings.UpdateStatePeriodOnFail);
                    var failedAttemptsCount = proxyConfigurationNode.GetAttributeInt32(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ProxyConfiguration.FailedAttemptsCount,
                        this.m_DefaultItemConfiguration.ProxySettings.FailedAttemptsCount);
                    return new ProxySettings(updateStatePeriod, updateStatePeriodOnFail, failedAttemptsCount);
                }
            }

            return null;
        }

        /// <summary>
        /// Copy of the three default proxy values.
        /// </summary>
        private ProxySettings GetDefaultProxySettings()
        {
            var result = new ProxySettings(
                this.m_DefaultItemConfiguration.ProxySettings.UpdateStatePeriod,
                this.m_DefaultItemConfiguration.ProxySettings.UpdateStatePeriodOnFail,
                this.m_DefaultItemConfiguration.ProxySettings.FailedAttemptsCount);
            return result;
        }

        /// <summary>
        /// Copy of the nine default connection values, including the default native app name and
        /// id.
        /// </summary>
        private ConnectionSettings GetDefaultConnectionSettings()
        {
            var result = new ConnectionSettings(this.m_DefaultItemConfiguration.ConnectionSettings.Application,
                                                this.m_DefaultItemConfiguration.ConnectionSettings.AdminUrl,
                                                this.m_DefaultItemConfiguration.ConnectionSettings.AuthMode,
                                                this.m_DefaultItemConfiguration.ConnectionSettings.SPAppClientId,
                                                this.m_DefaultItemConfiguration.ConnectionSettings.SPAppClientSecret,
                                                this.m_DefaultItemConfiguration.ConnectionSettings.CloudAppName,
                                                this.m_DefaultItemConfiguration.ConnectionSettings.CloudAppId,
                                                this.m_DefaultItemConfiguration.ConnectionSettings.NativeAppName,
                                                this.m_DefaultItemConfiguration.ConnectionSettings.NativeAppId);
            return result;
        }

        /// <summary>
        /// Returns null without a connection node. With one, seven values come from that node with
        /// defaults. Native app name and id come only from the managed object's NativeAppInfo node,
        /// under AuditedSystems and the audited system id, and never from the defaults.
        /// </summary>
        private ConnectionSettings GetConnectionSettings(IItemSitReportingNode itemNode, IManagedObjectNode mo)
        {
            using (var conConfigurationNode = itemNode.GetConnectionConfigurationNode())
            {
                if (conConfigurationNode != null)
                {
                    var application = conConfigurationNode.GetAttributeString(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ConnectionConfiguration.Application,
                        this.m_DefaultItemConfiguration.ConnectionSettings.Application);
                    var adminUrl = conConfigurationNode.GetAttributeString(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ConnectionConfiguration.AdminUrl,
                        this.m_DefaultItemConfiguration.ConnectionSettings.AdminUrl);
                    var authMode = conConfigurationNode.GetAttributeInt32(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ConnectionConfiguration.AuthMode,
                        this.m_DefaultItemConfiguration.ConnectionSettings.AuthMode);
                    var spAppClientId = conConfigurationNode.GetAttributeString(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ConnectionConfiguration.SPAppClientId,
                        this.m_DefaultItemConfiguration.ConnectionSettings.SPAppClientId);
                    var spAppClientSecret = conConfigurationNode.GetAttributeString(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ConnectionConfiguration.SPAppClientSecret,
                        this.m_DefaultItemConfiguration.ConnectionSettings.SPAppClientSecret);
                    var azureAppName = conConfigurationNode.GetAttributeString(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ConnectionConfiguration.CloudAppName,
                        this.m_DefaultItemConfiguration.ConnectionSettings.CloudAppName);
                    var azureAppId = conConfigurationNode.GetAttributeString(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.ConnectionConfiguration.CloudAppId,
                        this.m_DefaultItemConfiguration.ConnectionSettings.CloudAppId);

                    // GetChildByName is used without a null check here, unlike the
                    // CheckChildByName lookup below, so the AuditedSystems and audited system
                    // children are expected to exist.
                    using (var mainNode = mo.GetNode())
                    using (var collectorNode = mainNode.GetChildByName(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.Name))
                    using( var collectorSpaAccountNode = collectorNode.GetChildByName( this.m_Parameters.AuditedSystemId) )
                    {
                        var nativeAppInfoNode = collectorSpaAccountNode.CheckChildByName( "NativeAppInfo" );
                        // Both stay null when the NativeAppInfo child is absent. A managed object
                        // without that child gets a null native app name and id, even if the
                        // defaults carry values.
                        string nativeAppName = default, nativeAppId = default;
                        if (nativeAppInfoNode != null)
                        {
                            // The found node is disposed only on this branch; a null lookup needs
                            // no disposal.
                            using (var nativeAppInfo = nativeAppInfoNode)
                            {
                                nativeAppName = nativeAppInfo.GetAttributeString(AzureApiEntryPoint_Config.CONFIG__SD_APP_NAME);
                                nativeAppId = nativeAppInfo.GetAttributeString(AzureApiEntryPoint_Config.CONFIG__SD_APP_CLIENT_ID);
                            }
                        }

                        return new ConnectionSettings( application, adminUrl, authMode, spAppClientId, spAppClientSecret, azureAppName, azureAppId, nativeAppName, nativeAppId );
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Copy of the nine default request values, in constructor order.
        /// </summary>
        private RequestSettings GetDefaultRequestSettings()
        {
            var result = new RequestSettings(
                this.m_DefaultItemConfiguration.RequestSettings.RequestTimeout,
                this.m_DefaultItemConfiguration.RequestSettings.RequestDelay,
                this.m_DefaultItemConfiguration.RequestSettings.RetryCount, this.m_DefaultItemConfiguration.RequestSettings.RetryInterval,
                this.m_DefaultItemConfiguration.RequestSettings.RetryFactor,
                this.m_DefaultItemConfiguration.RequestSettings.ThrottlingErrorRetryMaxCount,
                this.m_DefaultItemConfiguration.RequestSettings.NetworkErrorRetryMaxCount,
                this.m_DefaultItemConfiguration.RequestSettings.NetworkErrorDelay,
                this.m_DefaultItemConfiguration.RequestSettings.MaxResponseLength);
            return result;
        }

        /// <summary>
        /// Returns null without a request node. Otherwise each of the nine integers falls back to
        /// its item default.
        /// </summary>
        private RequestSettings GetRequestSettings(IItemSitReportingNode itemNode)
        {
            using (var reqConfigurationNode = itemNode.GetRequestConfigurationNode())
            {
                if (reqConfigurationNode != null)
                {
                    var requestTimeout = reqConfigurationNode.GetAttributeInt32(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.RequestConfiguration.RequestTimeout,
                        this.m_DefaultItemConfiguration.RequestSettings.RequestTimeout);
                    var requestDelay = reqConfigurationNode.GetAttributeInt32(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.RequestConfiguration.RequestDelay,
                        this.m_DefaultItemConfiguration.RequestSettings.RequestDelay);
                    var retryCount = reqConfigurationNode.GetAttributeInt32(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.RequestConfiguration.RetryCount,
                        this.m_DefaultItemConfiguration.RequestSettings.RetryCount);
                    var retryInterval = reqConfigurationNode.GetAttributeInt32(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.RequestConfiguration.RetryInterval,
                        this.m_DefaultItemConfiguration.RequestSettings.RetryInterval);
                    var retryFactor = reqConfigurationNode.GetAttributeInt32(
                       global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.RequestConfiguration.RetryFactor,
                       this.m_DefaultItemConfiguration.RequestSettings.RetryFactor);
                    var throttlingErrorRetryMaxCount = reqConfigurationNode.GetAttributeInt32(
                       global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.RequestConfiguration.ThrottlingErrorRetryMaxCount,
                       this.m_DefaultItemConfiguration.RequestSettings.ThrottlingErrorRetryMaxCount);
                    var networkErrorRetryMaxCount = reqConfigurationNode.GetAttributeInt32(
                       global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.RequestConfiguration.NetworkErrorRetryMaxCount,
                       this.m_DefaultItemConfiguration.RequestSettings.NetworkErrorRetryMaxCount);
                    var networkErrorDelay = reqConfigurationNode.GetAttributeInt32(
                       global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.RequestConfiguration.NetworkErrorDelay,
                       this.m_DefaultItemConfiguration.RequestSettings.NetworkErrorDelay);
                    var maxResponseLength = reqConfigurationNode.GetAttributeInt32(
                       global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.RequestConfiguration.MaxResponseLength,
                       this.m_DefaultItemConfiguration.RequestSettings.MaxResponseLength);
                    return new RequestSettings(requestTimeout, requestDelay, retryCount, retryInterval, retryFactor, throttlingErrorRetryMaxCount, networkErrorRetryMaxCount, networkErrorDelay, maxResponseLength);
                }
            }

            return null;
        }

        /// <summary>
        /// Copy of the four default certificate values.
        /// </summary>
        private CertificateSettings GetDefaultCertificateSettings()
        {
            var result = new CertificateSettings(this.m_DefaultItemConfiguration.CertificateSettings.CertAppId,
                                                 this.m_DefaultItemConfiguration.CertificateSettings.CertAppName,
                                                 this.m_DefaultItemConfiguration.CertificateSettings.CertExpired,
                                                 this.m_DefaultItemConfiguration.CertificateSettings.CertExpiredGap);
            return result;
        }

        /// <summary>
        /// Returns null without a certificate node. App id and name are read as strings, expiry and
        /// expiry gap as integers, each with its own default.
        /// </summary>
        private CertificateSettings GetCertificateSettings(IItemSitReportingNode itemNode)
        {
            using (var cerConfigurationNode = itemNode.GetCertificateConfigurationNode())
            {
                if (cerConfigurationNode != null)
                {
                    var certAppId = cerConfigurationNode.GetAttributeString(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.CertificateConfiguration.CertAppId,
                        this.m_DefaultItemConfiguration.CertificateSettings.CertAppId);
                    var certAppName = cerConfigurationNode.GetAttributeString(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.CertificateConfiguration.CertAppName,
                        this.m_DefaultItemConfiguration.CertificateSettings.CertAppName);
                    var certExpired = cerConfigurationNode.GetAttributeInt32(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.CertificateConfiguration.CertExpired,
                        this.m_DefaultItemConfiguration.CertificateSettings.CertExpired);
                    var certExpiredGap = cerConfigurationNode.GetAttributeInt32(
                        global::Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration.StateInTimeReporting.CertificateConfiguration.CertExpiredGap,
                        this.m_DefaultItemConfiguration.CertificateSettings.CertExpiredGap);
                    return new CertificateSettings(certAppId, certAppName, certExpired, certExpiredGap);
                }
            }

            return null;
        }

        /// <summary>
        /// Item-level walk: from the item node to the item SIT settings child named in the
        /// parameters, then to the SPA configuration wrapper and its state-in-time reporting node.
        /// An ItemSitReportingNode2 is then passed to the reader. A missing level or a null reader
        /// result gives getDefaultValue().
        /// </summary>
        private T GetSitItemConfigurationNodeValue<T>( IACNode itemNode, Func<IItemSitReportingNode, T> getNodeValue, Func<T> getDefaultValue)
        {
            using (var sitContextSettingsNode = this.GetItemSitContextSettings( itemNode ))
            {
                if (sitContextSettingsNode != null)
                {
                    using (var sitConfigurationNode = new Ellavan.Spa.Common.Core.Configurations.Nodes.SpaConfigurationNode2(sitContextSettingsNode, false))
                    using (var sitItemConfigurationNode = sitConfigurationNode.GetStateInTimeReportingNode())
                    {
                        if (sitItemConfigurationNode != null)
                        {
                            using (var itemConfigurationNode = new Ellavan.Spa.Common.Core.Configurations.Nodes.ItemSitReportingNode2(sitItemConfigurationNode, false))
                            {
                                var nodeValue = getNodeValue(itemConfigurationNode);
                                return nodeValue != null ? nodeValue : getDefaultValue();
                            }
                        }
                    }
                }
            }

            return getDefaultValue();
        }

        /// <summary>
        /// Finds the item SIT settings child by the configured name; returns null when it is
        /// absent.
        /// </summary>
        private IACNode GetItemSitContextSettings(IACNode itemNode)
        {
            return itemNode.CheckChildByName(this.m_Parameters.ItemSitSettingsNodeName);
        }

        /// <summary>
        /// Despite the name, this reads the given node through GetCollectSettings and returns null
        /// when no collect node exists; it does not build defaults.
        /// </summary>
        private CollectSettings GetDefaultSitCollectSettings(IManagedObjectSitReportingNode mosit)
        {
            return this.GetCollectSettings(mosit);
        }

        /// <summary>
        /// Delegates to GetCollectAicSettings, so it returns null when the node has no collect
        /// child.
        /// </summary>
        private CollectSettings GetDefaultSitCollectAicSettings(IManagedObjectSitReportingNode mosit)
        {
            return this.GetCollectAicSettings(mosit);
        }

        /// <summary>
        /// Delegates to GetAicTimeouts, so it reads the node and never returns null.
        /// </summary>
        private AicContainerTimeouts GetDefaultAicContainerTimeouts(IManagedObjectSitReportingNode mosit)
        {
            return this.GetAicTimeouts(mosit);
        }

        /// <summary>
        /// Node-taking overload that delegates to GetTimeouts. It returns null without a timeout
        /// node, unlike the parameterless builder.
        /// </summary>
        private ContainerTimeouts GetDefaultContainerTimeouts(IManagedObjectSitReportingNode mosit)
        {
            return this.GetTimeouts( mosit );
        }

        /// <summary>
        /// Delegates to GetDatabaseSettings, so it returns null when the node has no database
        /// configuration child.
        /// </summary>
        private DatabaseSettings GetDefaultDatabaseSettings(IManagedObjectSitReportingNode mosit)
        {
            return this.GetDatabaseSettings( mosit );
        }
    }
}
