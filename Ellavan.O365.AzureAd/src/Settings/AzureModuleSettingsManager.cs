/*
 * Loads the Azure AD module configuration from modules.config under the audit system folder,
 * seeding the file with built-in defaults when it is missing. It then applies that configuration's
 * scope timeout and thread-pool limits to the process. ApplyContainerThreadingSettings reads
 * through GetAzureModuleSettings and traces any failure instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.Services.Configuration.ModuleSettings;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;
using Ellavan.O365.AzureAd.Resources;

namespace Ellavan.O365.AzureAd.Settings
{
    public class AzureModuleSettingsManager
    {
        // The Azure AD collector (104), which 106's snapshot collection starts for one scope item.
        public const string ContainerExeFilename = "Ellavan.O365.AzureAd.Reporter.exe";


        public static CommonModuleSettings GetAzureModuleSettings()
        {
            var commonSettings = 
                CommonSettingsUpdaterAccumulated.CreateDefaultCommonSettings(AzureAdConfigurationProvider.AzureAdAuditedSystemGuid);
            // The archive root comes from default common settings created for the Azure AD audited
            // system id.
            var pathManager = new RepositoryAzureAdPathManager(commonSettings.AuditArchive.ShortTermArchivePath);
            var moduleSettings = Path.Combine(pathManager.GetAuditSystemPath(), "modules.config");
            // Writes the default content only when the file is absent, so an existing, edited file
            // is kept as is.
            ModuleSettingsReader.CreateIfNotExists(moduleSettings, TechnicalResources.AzureDefaultModulesSettings);
            CommonModuleSettings result = ModuleSettingsReader.ReadModuleConfig<CommonModuleSettings>(moduleSettings);
            Trace.TraceInformation($@"DefaultModulesSettings:
{result}");
            return result;
        }

        public static void ApplyContainerThreadingSettings(out TimeSpan timeout)
        {
            // Set before the try because an out parameter must be assigned on every path,
            // including when reading settings throws.
            timeout = TimeSpanTimeout.InfiniteTimeSpan;

            try
            {
                CommonModuleSettings commonSettings =
                    GetAzureModuleSettings();

                // Zero or negative means no limit: 0 keeps the infinite timeout and is only
                // traced, while 600 gives a ten-minute timeout.
                if (commonSettings.ScopeRunningTimeout > 0)
                {
                    timeout = TimeSpan.FromSeconds(commonSettings.ScopeRunningTimeout);
                }
                else
                {
                    Trace.TraceInformation(@"ScopeRunningTimeout: " +
                                           commonSettings.ScopeRunningTimeout);
                }

                // The same value is used for both worker and I/O completion threads. These calls
                // return false and change nothing for out-of-range values; their results are not
                // checked.
                ThreadPool.SetMinThreads(commonSettings.ContainerThreadPoolMinThreads,
                    commonSettings.ContainerThreadPoolMinThreads);
                ThreadPool.SetMaxThreads(commonSettings.ContainerThreadPoolMaxThreads,
                    commonSettings.ContainerThreadPoolMaxThreads);
                Trace.TraceInformation("ApplyContainerThreadingSettings - finish");
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("ApplyContainerThreadingSettings - error\r\n" + ex.ToString());
            }
        }
    }
}
