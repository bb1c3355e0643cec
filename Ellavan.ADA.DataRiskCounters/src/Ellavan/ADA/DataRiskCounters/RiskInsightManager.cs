/*
 * Runs a periodic risk-counter collection on a System.Timers timer. Start loads counter settings
 * from a file whose directory comes from a registry value, falls back to defaults if that fails,
 * and creates the timer with the configured interval. It subscribes and starts the timer only when
 * the settings are enabled. Each tick stops the timer, runs PerformCollection, then restarts the
 * timer unless Stop has set the shared _stopRequested flag under _timerLock. PerformCollection
 * checks licences and settings, then collects and uploads results per licensed container while a
 * collection agent allows it. Dispose unhooks the handler and disposes the timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using Ellavan.ADA.Common.Registry;
using Ellavan.Auditing.Services.Counters;
using Timer = System.Timers.Timer;

namespace Ellavan.ADA.DataRiskCounters
{
    public class RiskInsightManager : IDisposable
    {
        /// <summary>
        /// Start creates this even when the settings are disabled, so Stop and Dispose can act on
        /// it; it stays null until Start gets that far.
        /// </summary>
        private Timer _timer;
        private static readonly Guid _productId = new Guid("84aa429d-2300-4e1e-aef9-ec05bc024611");
        private static readonly Guid _riskAssesmentProductId = new Guid("5e67b2c6-fbce-4b41-9d2e-18ad14afa821");
        /// <summary>
        /// Assigned by Start before the timer runs; each tick reads it through CreateAgent and
        /// RiskResultCollector.
        /// </summary>
        private CounterSettings _sessionSettings;
        /// <summary>
        /// Stop and the tick's restart check both take this lock. A Stop that arrives during a run
        /// therefore prevents the finally block from starting the timer again.
        /// </summary>
        private readonly object _timerLock = new object();
        /// <summary>
        /// Stop sets it and Start clears it; only the tick's finally block reads it.
        /// </summary>
        private bool _stopRequested;

        public void Start()
        {
            try
            {
                System.Diagnostics.Trace.TraceInformation("Attempting to start risk insight manager");

                var sessionSettings = LoadSessionSettings();
                _sessionSettings = sessionSettings;
                lock (_timerLock)
                {
                    // Clearing the flag lets Start after a Stop resume ticking.
                    _stopRequested = false;
                }
                _timer = new Timer(sessionSettings.GetInterval());
                // When disabled, the timer exists but has no handler and is never started.
                if (!sessionSettings.IsEnabled())
                {
                    return;
                }
                _timer.Elapsed += OnTimerElapsed;
                _timer.Start();
            }
            catch (Exception ex)
            {
                // Any startup error is only traced, which leaves the manager with no running
                // timer.
                System.Diagnostics.Trace.TraceError("Error while process startup. Details: {0}", ex);
            }
        }

        public void Stop()
        {
            lock (_timerLock)
            {
                _stopRequested = true;
                // Null-conditional because Stop may run before Start or after Start failed before
                // creating the timer.
                _timer?.Stop();
            }
        }

        /// <summary>
        /// Returns the text of sessionSettings.ini, not a path. The file sits in the directory read
        /// from the registry, and a missing value or file throws to the caller.
        /// </summary>
        private string GetFilePath()
        {
            var basePath = RegistryMethods.GetRegistryKey(string.Empty, string.Empty, ResourceStrings.GetString(761926563));
            var fileName = "sessionSettings.ini";
            var keyFile = Path.Combine(basePath, fileName);
            return File.ReadAllText(keyFile);
        }

        /// <summary>
        /// Any failure to read or parse the file gives a default CounterSettings, so Start always
        /// has settings to work with.
        /// </summary>
        private CounterSettings LoadSessionSettings()
        {
            try
            {
                var text = GetFilePath();
                System.Diagnostics.Trace.TraceInformation("Successful session settings load from file");
                // The success trace is written before parsing, so a parse failure logs both this
                // message and the fallback one.
                return new CounterSettingsParser().Parse(text);
            }
            catch (Exception)
            {
                System.Diagnostics.Trace.TraceInformation("Failed to load session settings from file, using default values");
            }

            return new CounterSettings();
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Stopping first keeps a slow run from overlapping the next tick; the finally
                // block restarts the timer even after a failure, unless Stop was called, so the
                // interval counts from the end of each run.
                _timer.Stop();
                PerformCollection();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Error while performing collection. Details: {0}", ex);
            }
            finally
            {
                lock (_timerLock)
                {
                    if (!_stopRequested)
                    {
                        _timer.Start();
                    }
                }
            }
        }

        private void AddNetworkObjects()
        {
            var results = new List<RiskResult>();
            var time = DateTime.UtcNow;
            results.Add(new RiskResult { CollectionTime = time, MaxValue = 1000, Value = 1, Name = "RiskTest1" });
            results.Add(new RiskResult { CollectionTime = time, MaxValue = 1000, Value = 2, Name = "RiskTest2" });
            results.Add(new RiskResult { CollectionTime = time, MaxValue = 1000, Value = 3, Name = "RiskTest3" });
            using (var riskResultsAppender = new RiskCountersPublisher(_productId))
            {
                riskResultsAppender.UploadRisks(Guid.NewGuid(), results);
            }
        }

        private void CollectForAllContainers(ContainerConfigurationSource containerSource, RiskCountersPublisher riskResultsAppender)
        {
            try
            {
                var riskResultCollector = new RiskResultCollector(_sessionSettings);
                var containers = containerSource.GetLicensedContainersConfigurations();

                foreach (var container in containers)
                {
                    try
                    {
                        var containerResult = riskResultCollector.CollectRiskResults(container);
                        riskResultsAppender?.UploadRisks(container.Id, containerResult);

                        containerSource.AddContainerConfiguration(container);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError("Cannot perform risk insight processing for container {0}.\r\n{1}", container.AuditSystemSettings.ContainerName, ex);
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError("Error while performing collection. Details: {0}", e);
            }
            finally
            {
                containerSource.ClearContainerConfigurations();
            }
        }

        /// <summary>
        /// Combines a data-classification status check with a single-instance check into one
        /// cursor. Concurrency.UseLocal selects SingleInstanceGuard and any other level selects
        /// SingleInstanceWaiter. PerformCollection collects only when this cursor's MoveNext
        /// returns true, and disposes it after the run.
        /// </summary>
        private IDisposableCursor CreateAgent()
        {
            var agents = new List<IDisposableCursor>();
            agents.Add(new DataClassificationStatusCheck());

            // The containers come from the same id as _riskAssesmentProductId and are handed to
            // whichever single-instance check is chosen below.
            var containers = Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers.CommonContainerConfigurationHelper.LoadContainers(new Guid("5e67b2c6-fbce-4b41-9d2e-18ad14afa821"));
            if (_sessionSettings.GetLevel() == Concurrency.UseLocal)
                agents.Add(new SingleInstanceGuard(containers));
            else
                agents.Add(new SingleInstanceWaiter(containers));

            return new CompositeCheck(agents);
        }

        /// <summary>
        /// Passes three gates in order: both licences must be neither freeware nor expired, data
        /// classification must be enabled after its settings refresh, and RiskAssessmentEnabled
        /// must be set. If any gate fails, the method traces and returns without collecting.
        /// Exceptions are caught here, so OnTimerElapsed's own catch rarely sees one.
        /// </summary>
        private void PerformCollection()
        {
            ContainerSettingsManager licenseManager = null;
            try
            {
                var licenseManagerCore = new Ellavan.AuditCoreHelpers.LicenseHelper.LicenseManager(_productId);

                var licenseManagerModule =
                    new Ellavan.AuditCoreHelpers.LicenseHelper.LicenseManager(_riskAssesmentProductId);

                // license is unlicenced
                if (licenseManagerCore.Freeware || licenseManagerModule.Freeware || licenseManagerCore.Expired || licenseManagerModule.Expired)
                {
                    System.Diagnostics.Trace.TraceInformation("Collector is not licensed, performing information collection skipped");
                    return;
                }

                // data classification settings update
                var dataClassificationSettingsUpdater = new Ellavan.AuditCoreHelpers.DataClassificationSettingsUpdater(Ellavan.AuditCore.ConfigServerFactory.GetInstance());
                var classificationSettings = new Ellavan.AuditCoreHelpers.DataClassificationSettings();
                // UpdateSettings fills classificationSettings from the config server; Enabled is
                // read only after this call.
                dataClassificationSettingsUpdater.UpdateSettings(classificationSettings);
                if (!classificationSettings.Enabled)
                {
                    System.Diagnostics.Trace.TraceInformation("Cannot perform information collection because data classification is not enabled.");
                    return;
                }

                System.Diagnostics.Trace.TraceInformation("Performing information collection");

                var settings = new CommonSettingsLoader(_productId).LoadCommonSettings();
                if (!settings.ProductLicenseState.RiskAssessmentEnabled)
                {
                    System.Diagnostics.Trace.TraceInformation("Skipping collection because Risk Assesment is not enabled in settings");
                    return;
                }

                // This is assigned only after all gates pass, so the finally block clears
                // configurations only for runs that got this far.
                licenseManager = new ContainerSettingsManager(_productId, settings.AuditArchive.ShortTermArchivePath);
                var containers = licenseManager.GetLicensedContainersConfigurations();

                var riskResultCollector = new RiskResultCollector(_sessionSettings);

                // With no licensed containers the agent is never created and nothing is uploaded.
                if (containers.Any())
                {
                    using (var collectionAgent = this.CreateAgent())
                    {
                        System.Diagnostics.Trace.TraceInformation("Initializing collection agent");
                        // When MoveNext is false the whole tick is skipped; the timer still
                        // restarts afterwards.
                        if (collectionAgent.MoveNext())
                        {
                            System.Diagnostics.Trace.TraceInformation("Performing collection for all containers");

                            using (var riskResultsAppender = new RiskCountersPublisher(_productId))
                            {
                                // Each container is handled separately, so a failure on one
                                // container is logged and the loop moves on to the next.
                                foreach (var container in containers)
                                {
                                    System.Diagnostics.Trace.TraceInformation("Collection for container {0}", container.AuditSystemSettings.ContainerName);
                                    try
                                    {
                                        var containerResult = riskResultCollector.CollectRiskResults(container);
                                        riskResultsAppender.UploadRisks(container.Id, containerResult);

                                        // Reached only after collection and upload both succeed,
                                        // so only successful containers are recorded before the
                                        // finally block clears the list.
                                        licenseManager.AddContainerConfiguration(container);
                                    }
                                    catch (Ellavan.Common.Services.Threading.OperationAlreadyExecutingException)
                                    {
                                        System.Diagnostics.Trace.TraceInformation("Operation already in progress. Skipping collection.");
                                    }
                                    catch (Exception ex)
                                    {
                                        System.Diagnostics.Trace.TraceError("Cannot perform risk insight processing for container {0}.\r\n{1}", container.AuditSystemSettings.ContainerName, ex);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError("Error while performing collection. Details: {0}", e);
            }
            finally
            {
                if (licenseManager != null)
                {
                    licenseManager.ClearContainerConfigurations();
                }
            }
        }

        /// <summary>
        /// Returns at once if Start never created a timer. Removing the handler first means later
        /// Elapsed events no longer reach OnTimerElapsed. It does not set _stopRequested.
        /// </summary>
        public void Dispose()
        {
            if (_timer == null)
            {
                return;
            }
            _timer.Elapsed -= OnTimerElapsed;
            _timer?.Dispose();
        }
    }
}
