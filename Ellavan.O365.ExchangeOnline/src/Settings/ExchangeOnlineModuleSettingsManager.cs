/*
 * Loads module settings for a container from Settings.xml under the collector path of its
 * short-term archive, creating the file from embedded defaults when absent. It then applies
 * timeout and thread-pool values taken from those settings. The common and the Exchange Online
 * settings types are both deserialised from that same file. The mailbox result size is read once
 * and cached in a static field.
 */
namespace Ellavan.O365.ExchangeOnline.Settings
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using Ellavan.AuditCoreHelpers;
    using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
    using Ellavan.O365.ExchangeOnline.Resources;
    using Ellavan.Common.Services.Configuration.ModuleSettings;
    using Ellavan.Common.Services.Configuration.ModuleSettings.Exceptions;
    using System.IO;
    using Ellavan.Common.Services.Threading;

    public class ExchangeOnlineModuleSettingsManager
    {
        /// <summary>
        /// Resolves the container configuration, then the collector directory under its short-term
        /// archive path. The new() constraint lets the generic reader create T.
        /// </summary>
        public static T GetExchangeOnlineModuleSettings<T>(Guid containerGuid) where T : new()
        {
            var containerConfiguration = new CommonContainerConfigurationProvider(containerGuid, ExchangeOnlineAuditSystemSettings.ExchangeOnlineAuditedSystemGuid).GetConfiguration();
            var pathManager = new RepositoryPathManager(containerGuid, containerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);
            var modulesSettingsFile = Path.Combine(pathManager.GetCollectorPath(), "Settings.xml");
            var filePath = modulesSettingsFile;
            var defaultModuleSettings = TechnicalResources.ExchangeOnlineDefaultModulesSettings;
            // Writing the default resource first means the read that follows finds a file even for
            // a new container.
            ModuleSettingsReader.CreateIfNotExists(filePath, defaultModuleSettings);
            var moduleSettings = ModuleSettingsReader.ReadModuleConfig<T>(modulesSettingsFile);
            // The ?. lets a null result be traced instead of throwing.
            var moduleConfigMessage = "------------ ModuleSettings = " + moduleSettings?.ToString();
            Trace.TraceInformation(moduleConfigMessage);
            return moduleSettings;
        }

        public static CommonModuleSettings GetCommonModuleSettings(Guid containerGuid)
        {
            return GetExchangeOnlineModuleSettings<CommonModuleSettings>(containerGuid);
        }

        public static ExchangeOnlineModuleSettings GetExchangeOnlineModuleSettings(Guid containerGuid)
        {
            return GetExchangeOnlineModuleSettings<ExchangeOnlineModuleSettings>(containerGuid);
        }

        public static void ApplyContainerThreadingSettings(Guid containerGuid, out TimeSpan timeout)
        {
            // The infinite timeout stays in place when the setting is zero or negative, or when
            // loading fails before it is assigned.
            timeout = TimeSpanTimeout.InfiniteTimeSpan;
            try
            {
                var commonModuleSettings = GetCommonModuleSettings(containerGuid);
                if (commonModuleSettings.ScopeRunningTimeout > 0)
                {
                    // For example, a ScopeRunningTimeout of 3600 gives a one-hour timeout.
                    timeout = TimeSpan.FromSeconds(commonModuleSettings.ScopeRunningTimeout);
                }
                else
                {
                    var res = "Container Timeout is disabled in module settings. Value = " + commonModuleSettings.ScopeRunningTimeout;
                    Trace.TraceInformation(res);
                }

                // The same minimum and maximum are used for both worker and I/O completion
                // threads.
                ThreadPool.SetMinThreads(commonModuleSettings.ContainerThreadPoolMinThreads, commonModuleSettings.ContainerThreadPoolMinThreads);
                ThreadPool.SetMaxThreads(commonModuleSettings.ContainerThreadPoolMaxThreads, commonModuleSettings.ContainerThreadPoolMaxThreads);
                Trace.TraceInformation("[ExchangeOnline] Setting up container process settings from ModuleSettings.xml.");
            }
            catch (Exception e)
            {
                // Errors are only traced. The caller goes on with whatever timeout was assigned
                // before the failure, and with the thread pool as it stood.
                Trace.TraceInformation("[ExchangeOnline] Error while setting up container process settings from ModuleSettings.xml " + e.ToString());
            }
        }

        private static object modSetLock = new object();
        /// <summary>
        /// Zero marks the cache as empty. Stored values are always at least 1, so once the cache is
        /// filled it is never reloaded.
        /// </summary>
        private static uint mailboxResultSize = 0;
        public static uint GetMailboxResultSize(Guid containerGuid)
        {
            // The cache is not keyed by containerGuid, so after the first successful call every
            // container gets that first value. If reading the settings throws, the exception
            // propagates and the cache stays empty, so the next call tries again.
            lock (modSetLock)
            {
                if (mailboxResultSize == 0)
                {
                    var exchangeOnlineModuleSettings = ExchangeOnlineModuleSettingsManager.GetExchangeOnlineModuleSettings<ExchangeOnlineModuleSettings>(containerGuid);
                    // Zero and negative values fall back to 200.
                    if (exchangeOnlineModuleSettings.GetMailboxResultSize < 1)
                    {
                        mailboxResultSize = (uint)200;
                    }
                    else
                    {
                        mailboxResultSize = (uint)exchangeOnlineModuleSettings.GetMailboxResultSize;
                    }
                }
                return mailboxResultSize;
            }
        }

    }
}
