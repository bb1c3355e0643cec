/*
 * Builds the per-DC event collection statistics used when early backward analysis works by event
 * time. Load reads stored statistics for the scope's domain, and for the forest root when root
 * collection is enabled and the scope is not the root domain. Each stored set is first narrowed by
 * the agent ini DC filter. If any DC currently reported for that domain has no stored entry, the
 * whole set is dropped so analysis starts as on a first run. Otherwise, DCs whose timing shows
 * silence or failed collection are left out. The two stored-statistic managers are created in the
 * constructor and released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.Repository;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.Services.Time;

namespace Ellavan.ADA.DirSyncMatcher
{
    public class AdAnalyzerEventStatisticManager : IAdAnalyzerEventStatisticManager, IDisposable
    {
        private readonly ActiveDirectoryCommonSettings settings;
        private readonly AdCollectorSettings adCollectorSettings;
        /// <summary>
        /// When false, Load never touches the forest statistics and reports the root domain as not
        /// collected.
        /// </summary>
        private readonly bool collectRootDomain;
        /// <summary>
        /// Reads stored statistics for the scope's own domain, created from the scope Id.
        /// </summary>
        private readonly EventCollectionStatisticManager statDomainManager;
        /// <summary>
        /// Reads stored statistics for the forest root. It is created by the root factory from the
        /// same scope Id.
        /// </summary>
        private readonly EventCollectionStatisticManager statForestManager;
        /// <summary>
        /// Shared by every filtering step, so DC names from directory queries and from stored
        /// statistics are judged by the same rule.
        /// </summary>
        private readonly AgentIniDomainControllerFilter domainControllerFilter;

        public AdAnalyzerEventStatisticManager(ActiveDirectoryCommonSettings settings, AdCollectorSettings adCollectorSettings,
            bool collectRootDomain, Repository repository)
        {
            this.settings = settings;
            this.adCollectorSettings = adCollectorSettings;
            this.collectRootDomain = collectRootDomain;
            statDomainManager = new EventCollectionStatisticManagerFactory(settings.ScopeSettings.Id, repository).CreateStatisticManager();
            statForestManager = new EventCollectionStatisticManagerRootFactory(settings.ScopeSettings.Id, repository).CreateStatisticManager();
            this.domainControllerFilter = new AgentIniDomainControllerFilter();
        }

        /// <summary>
        /// Asks the cached provider for the DCs of the scope's domain and keeps those the agent ini
        /// filter accepts, in the provider's order, logging each rejected name.
        /// </summary>
        private IEnumerable<string> GetActualDomainControllersFilteredByAgent()
        {
            List<string> forest_actualDCNames;
            string dcName;

            var collector = new DomainControllersProviderCached(false, true);
            var dc = collector.GetDomainControllers(settings.ScopeSettings.Name, null);

            forest_actualDCNames = new List<string>();

            foreach (var domainController in dc)
            {
                dcName = domainController;
                if (domainControllerFilter.Filter(dcName))
                {
                    forest_actualDCNames.Add(dcName);
                }
                else
                {
                    Trace.TraceInformation("Agents ini file rejected DC: " + dcName);
                }
            }

            Trace.TraceInformation("Requested DCs from agents ini file: " + string.Join(", ", forest_actualDCNames.ToArray()));
            return forest_actualDCNames;
        }

        /// <summary>
        /// Same as the domain version, but the DCs are looked up for the root domain name derived
        /// from the scope name.
        /// </summary>
        private IEnumerable<string> GetRootDomainControllersFilteredByAgent()
        {
            List<string> forest_actualDCNames = new List<string>();
            var rootDomainCName = ADChangeSecure.GetRootDomainCName(settings.ScopeSettings.Name);
            var collector = new DomainControllersProviderCached(false, true);
            var dc = collector.GetDomainControllers(rootDomainCName, null);
            foreach (var domainController in dc)
            {
                if (domainControllerFilter.Filter(domainController))
                {
                    forest_actualDCNames.Add(domainController);
                }
                else
                {
                    Trace.TraceInformation("Agents ini file rejected DC: " + domainController);
                }
            }

            Trace.TraceInformation("Requested DCs from agents ini file: " + string.Join(", ", forest_actualDCNames.ToArray()));
            return forest_actualDCNames;
        }

        /// <summary>
        /// Loads the stored statistics through the given manager and copies only the entries whose
        /// DC name passes the agent ini filter.
        /// </summary>
        private Dictionary<string, DcEventCollectionStatistic> FilterDomainControllers(EventCollectionStatisticManager statisticManager)
        {
            var statisticSmall = statisticManager.Load();
            var statistic = new Dictionary<string, DcEventCollectionStatistic>();
            foreach (var keyValue in statisticSmall.Keys)
            {
                if (domainControllerFilter.Filter(keyValue))
                {
                    statistic.Add(keyValue, statisticSmall[keyValue]);
                }
                else
                {
                    Trace.TraceInformation("Agents ini file rejected DC: " + keyValue);
                }
            }
            return statistic;
        }

        /// <summary>
        /// Keeps a DC only if it passes three timing checks in turn. The first check that fails
        /// logs a reason and skips the DC, so at most one message is logged per DC.
        /// </summary>
        private Dictionary<string, DcEventCollectionStatistic> GetDcInformationFrom(Dictionary<string, DcEventCollectionStatistic> statistic)
        {
            string dcName;
            DcEventCollectionStatistic value;
            var filteredDCInfo = new Dictionary<string, DcEventCollectionStatistic>();
            foreach (var key in statistic.Keys)
            {
                dcName = key;
                value = statistic[dcName];
                // Silent DC check. For example, with SilentDcAnalyzeWaitTime of 1h, a
                // LastSuccessCollection of 12:00 and a LastEventTime of 10:30 give 1.5h, which is
                // greater than 1h, so the DC is skipped.
                if (value.LastSuccessCollection - value.LastEventTime > adCollectorSettings.SilentDcAnalyzeWaitTime)
                {
                    var message = "DC " + dcName +
                    " will not be used in AD changes replication because since last change processing event" +
                    string.Format(" for more than {0} passed - WasAccessible == true & LastSuccessCollection - LastEventTime > SilentDcAnalyzeWaitTime", adCollectorSettings.SilentDcAnalyzeWaitTime);
                    Trace.TraceInformation(message);
                    continue;
                }

                // Failed collection check. For example, a LastCollectionTry of 14:00 and a
                // LastSuccessCollection of 12:00 give 2h; the DC is skipped if
                // FailedDcAnalyzeWaitTime is under 2h.
                if (value.LastCollectionTry - value.LastSuccessCollection > adCollectorSettings.FailedDcAnalyzeWaitTime)
                {
                    Trace.TraceInformation("DC \"" + dcName +
                        "\" will not be used in reading events from Security log - WasAccessible == false &&" +
                            "LastSuccessCollection has been empty since " + value.LastSuccessCollection.DateTimeToUtcUnderscoreStringWithoutMs() +
                        " and still is. Trying to collect" +
                        " since " + value.LastCollectionTry.DateTimeToUtcUnderscoreStringWithoutMs() + " failed time. Skipping it " +
                        string.Format("for FailedDcAnalyzeWaitTime:{0}", adCollectorSettings.FailedDcAnalyzeWaitTime));
                    continue;
                }

                // Stale statistic check, measured against the current UTC time rather than any
                // stored time.
                if (DateTime.UtcNow - value.LastSuccessCollection > adCollectorSettings.NoStatisticDcAnalyzeWaitTime)
                {
                    Trace.TraceInformation("DC \"" + dcName +
                        "\" will not be used in reading events from Security log - WasAccessible == false &&" +
                            "LastSuccessCollection has been empty since " + value.LastSuccessCollection.DateTimeToUtcUnderscoreStringWithoutMs() +
                        " failed time. Skipping it " +
                        string.Format("for NoStatisticDcAnalyzeWaitTime:{0}", adCollectorSettings.NoStatisticDcAnalyzeWaitTime));
                    continue;
                }

                // Reached only when all three checks pass.
                filteredDCInfo.Add(dcName, value);
            }
            return filteredDCInfo;
        }

        /// <summary>
        /// Returns an empty dictionary whenever a DC currently reported for the domain is missing
        /// from the stored statistics. Otherwise it returns the time-filtered entries. If no DCs
        /// are reported, nothing counts as missing and the stored entries are used.
        /// </summary>
        private Dictionary<string, DcEventCollectionStatistic> LoadStatisticForDomain()
        {
            var missedDCs = false;
            var result = new Dictionary<string, DcEventCollectionStatistic>();
            var statistic = FilterDomainControllers(statDomainManager);
            var actualDCNames = new List<string>();

            actualDCNames.AddRange(GetActualDomainControllersFilteredByAgent());

            // if any DC has no history in statistic - we need to return empty statistic and process
            // all host events from start as it were first run.
            // This is non-destructive method because in forest there can be other DCs with statistic and will work together normal.
            foreach (var actualDCName in actualDCNames)
            {
                // DC names are compared ignoring case. The first missing DC ends the loop, since
                // one missing DC is enough to drop the whole set.
                if (!statistic.Any(keyValuePair => keyValuePair.Key.Equals(actualDCName, StringComparison.OrdinalIgnoreCase)))
                {
                    Trace.TraceWarning("There is no statistic in last time for dc:" + actualDCName + ", looks like we need first run on it. Abort catching last time statistic.");
                    missedDCs = true;
                    break;
                }
            }

            // When a DC was missing, result stays the empty dictionary created above.
            if (!missedDCs)
            {
                result = GetDcInformationFrom(statistic);
            }
            return result;
        }

        /// <summary>
        /// Same rule as LoadStatisticForDomain, applied to the forest root statistics and the DCs
        /// of the root domain.
        /// </summary>
        private Dictionary<string, DcEventCollectionStatistic> LoadStatisticForForest()
        {
            var missedDCs = false;
            var result = new Dictionary<string, DcEventCollectionStatistic>();
            var statistic = FilterDomainControllers(statForestManager);
            var actualDCNames = new List<string>();

            actualDCNames.AddRange(GetRootDomainControllersFilteredByAgent());

            // if any DC has no history in statistic - we need to return empty statistic and process
            // all host events from start as it were first run.
            // This is non-destructive method because in forest there can be other DCs with statistic and will work together normal.
            foreach (var actualDCName in actualDCNames)
            {
                if (!statistic.Any(keyValuePair => keyValuePair.Key.Equals(actualDCName, StringComparison.OrdinalIgnoreCase)))
                {
                    Trace.TraceWarning("There is no statistic in last time for dc:" + actualDCName + ", looks like we need first run on it. Abort catching last time statistic.");
                    missedDCs = true;
                    break;
                }
            }

            if (!missedDCs)
            {
                result = GetDcInformationFrom(statistic);
            }
            return result;
        }

        /// <summary>
        /// Combines the domain statistics with the root statistics. The root part stays empty
        /// unless root collection is enabled and the scope domain differs from the root.
        /// </summary>
        public DomainEventStatisticContainer Load()
        {
            Dictionary<string, DcEventCollectionStatistic> statisticRoot;
            bool isRootDomainCollected;
            var statisticDomain = LoadStatisticForDomain();

            statisticRoot = new Dictionary<string, DcEventCollectionStatistic>();

            if (collectRootDomain)
            {
                var rootDomain = Singleton<DomainConfiguration>.Instance.GetDomainDN(settings.ScopeSettings.Name);
                var rootRootDomain = ADChangeSecure.GetRootDomainDNameFromProperty(settings.ScopeSettings.Name);
                // Compares the scope domain's DN with the root domain DN, ignoring case. Equal
                // values mean the scope is itself the root, so its domain statistics already cover
                // it.
                if (string.Equals(rootDomain, rootRootDomain, StringComparison.OrdinalIgnoreCase))
                {
                    Trace.TraceInformation("Using DC statistic from domain: domain is root: " + rootDomain);
                    isRootDomainCollected = false;
                }
                else
                {
                    isRootDomainCollected = true;
                    // The root flag is set only on this path, the one place forest statistics are
                    // loaded.
                    statisticRoot = LoadStatisticForForest();
                }
            }
            else
            {
                var verboseText = "Collecting root domain is disabled, configuration: DomianNameToProcessNames parameter in setings.ini";
                Trace.TraceInformation(verboseText);
                isRootDomainCollected = false;
            }

            // statisticRoot is an empty dictionary whenever isRootDomainCollected is false.
            var statStorage = new DomainEventStatisticContainer(statisticDomain, statisticRoot, isRootDomainCollected);
            return statStorage;

        }

        /// <summary>
        /// Disposes both statistic managers, using null-conditional calls.
        /// </summary>
        public void Dispose()
        {
            statDomainManager?.Dispose();
            statForestManager?.Dispose();
        }
    }
}
