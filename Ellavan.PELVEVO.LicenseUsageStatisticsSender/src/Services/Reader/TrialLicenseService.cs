/*
 * Keeps two configuration-server nodes of trial license counters: a cache of trial licenses
 * waiting to be reported, and a record of licenses already reported along with their expiration
 * dates. CacheTrialLicenses runs before a report is built. It prunes both nodes against the
 * current license list, caches trial licenses not yet recorded as sent, and drops expired sent
 * records. After a successful send, SaveNotExpiredSentTrialLicenses records what went out and
 * RemoveSentCachedTrialLicenses removes it from the cache, so each trial license is reported once
 * until its record expires. Expiration dates are stored as ISO strings in UTC and read back as
 * local time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.CommonHelper;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Reader
{
    internal sealed class TrialLicenseService : ITrialLicensesService
    {
        private readonly IConfigServer _configServer;

        public TrialLicenseService(
            IConfigServer configServer)
        {
            _configServer = configServer;
        }

        /// <summary>
        /// Refreshes the cache from the current license list and persists both nodes. The sent node
        /// is only read and pruned here, never created, so it is stored only when it already
        /// existed.
        /// </summary>
        public void CacheTrialLicenses(
            IReadOnlyCollection<LicenseInfo> actualLicensesInformation)
        {
            // Falls back to a new empty node when nothing is stored yet, so later steps always
            // have a cache node to add children to.
            var cachedTrialLicenses =
                _configServer.RetrieveByPathIfExists(
                                 TrialLicenseConfigurationConstants.CachedTrialLicensesUsageKeyPath) ??
                             ACNodeFactory.CreateNode(TrialLicenseConfigurationConstants
                                 .CachedTrialLicensesUsageKeyPath);

            // May be null when no license has been reported yet; every helper that receives it
            // checks for null.
            var sentTrialLicenses =
                _configServer.RetrieveByPathIfExists(
                    TrialLicenseConfigurationConstants.SentTrialLicensesUsageKeyPath);

            var actualTrialLicenseCounterNames = actualLicensesInformation
                .Select(license => license.CounterName)
                .ToHashSet();

            // Counters that no longer appear in the current license list are dropped from both
            // nodes, whatever their type.
            RemoveNonExistingCounters(actualTrialLicenseCounterNames, cachedTrialLicenses);
            RemoveNonExistingCounters(actualTrialLicenseCounterNames, sentTrialLicenses);

            // The sequence is lazy and is evaluated in the loop below, after the sent node was
            // pruned. A counter removed from the sent node above is therefore treated as new
            // again.
            var newTrialLicenses = RetrieveNewTrialLicenses(actualLicensesInformation, sentTrialLicenses);
            foreach (var newTrialLicense in newTrialLicenses)
            {
                CreateTrialLicense(cachedTrialLicenses, newTrialLicense);
            }

            // Runs after the new-license check, so a sent record that has just expired still
            // blocks re-caching during this call and is removed only afterwards.
            RemoveExpiredTrialLicenses(sentTrialLicenses);

            _configServer.Store(cachedTrialLicenses, EnumStoreMode.ShapshotAsBaseAndStoreBindings);
            if (sentTrialLicenses != null)
            {
                _configServer.Store(sentTrialLicenses, EnumStoreMode.ShapshotAsBaseAndStoreBindings);
            }
        }

        public IEnumerable<TrialLicenseInformation>
            GetTrialLicenses()
        {
            var usageStatisticsKey = _configServer.RetrieveByPathIfExists(
                TrialLicenseConfigurationConstants.CachedTrialLicensesUsageKeyPath);

            // A missing node, a missing child dictionary and an empty node all give an empty array
            // rather than null.
            if (usageStatisticsKey?.ChildrenDict == null || usageStatisticsKey.ChildCount == 0)
            {
                return Array.Empty<TrialLicenseInformation>();
            }

            return usageStatisticsKey.ChildrenDict
                .Select(i => RetrieveTrialLicense(i.Value)).ToArray();
        }

        public IReadOnlyCollection<string>
            GetSentLicenseCounterNames()
        {
            var usageStatisticsKey = _configServer.RetrieveByPathIfExists(
                TrialLicenseConfigurationConstants.SentTrialLicensesUsageKeyPath);

            if (usageStatisticsKey?.ChildrenDict == null || usageStatisticsKey.ChildCount == 0)
            {
                return Array.Empty<string>();
            }

            return usageStatisticsKey.ChildrenDict.Select(i => i.Key).ToArray();
        }

        /// <summary>
        /// Records only licenses whose expiration is still in the future; expired ones are skipped.
        /// Existing child nodes are reused, so sending the same counter again only overwrites its
        /// stored date.
        /// </summary>
        public void SaveNotExpiredSentTrialLicenses(IEnumerable<TrialLicenseInformation> trialLicenses)
        {
            var sentTrialLicenses = _configServer
                                        .RetrieveByPathIfExists(TrialLicenseConfigurationConstants
                                            .SentTrialLicensesUsageKeyPath) ??
                                    ACNodeFactory.CreateNode(TrialLicenseConfigurationConstants
                                        .SentTrialLicensesUsageKeyPath);

            foreach (var trialLicense in trialLicenses)
            {
                // The comparison is done in UTC against DateTime.UtcNow. A license expiring
                // exactly now counts as expired and is not recorded.
                var expiredDate = trialLicense.LicenseExpirationDate.ToUniversalTime();
                if (expiredDate <= DateTime.UtcNow)
                {
                    continue;
                }

                var node = sentTrialLicenses.CheckChildByName(trialLicense.CounterName)
                           ?? sentTrialLicenses.AddChild(trialLicense.CounterName,
                               TrialLicenseConfigurationConstants.CounterNodeClass);

                var dateToString = IsoDateTimeParser.ToString(expiredDate);
                node.SetAttribute(TrialLicenseConfigurationConstants.ExpiredDateKeyName, dateToString);
            }

            _configServer.Store(sentTrialLicenses, EnumStoreMode.Snapshot);
        }

        /// <summary>
        /// Removes from the cache every counter whose name matches a sent license. Names that are
        /// not cached are ignored, and nothing is stored when the cache is missing or empty.
        /// </summary>
        public void RemoveSentCachedTrialLicenses(IEnumerable<TrialLicenseInformation> sendedTrialLicenses)
        {
            var cachedTrialLicenses = _configServer.RetrieveByPathIfExists(
                TrialLicenseConfigurationConstants.CachedTrialLicensesUsageKeyPath);

            if (cachedTrialLicenses?.ChildrenDict == null || cachedTrialLicenses.ChildCount == 0)
            {
                return;
            }

            var sendedCounterNames = sendedTrialLicenses.Select(i => i.CounterName).ToHashSet();

            foreach (var i in cachedTrialLicenses.ChildrenDict)
            {
                if (sendedCounterNames.Contains(i.Key))
                {
                    cachedTrialLicenses.RemoveChild(i.Value);
                }
            }

            _configServer.Store(cachedTrialLicenses, EnumStoreMode.ShapshotAsBaseAndStoreBindings);
        }

        /// <summary>
        /// Removes each child whose key is not in the given name set. A null node or a null child
        /// dictionary is left as it is.
        /// </summary>
        private static void RemoveNonExistingCounters(
            HashSet<string> actualTrialLicensesAliases, IACNode cachedLicenses)
        {
            if (cachedLicenses?.ChildrenDict == null)
            {
                return;
            }

            foreach (var cachedLicense in cachedLicenses.ChildrenDict)
            {
                if (actualTrialLicensesAliases.Contains(cachedLicense.Key))
                {
                    continue;
                }

                cachedLicenses.RemoveChild(cachedLicense.Value);
            }
        }

        /// <summary>
        /// The filter ensures that LastTrialExpirationDate has a value, so reading .Value in the
        /// projection cannot fail. CompanyName is mapped to LicenseName.
        /// </summary>
        private static IEnumerable<TrialLicenseInformation> RetrieveNewTrialLicenses(
            IEnumerable<LicenseInfo> actualTrialLicenses, IACNode sentTrialLicenseCounters)
        {
            var newTrialLicenses =
                actualTrialLicenses.Where(license => CheckIsNewTrialLicense(license, sentTrialLicenseCounters));
            return newTrialLicenses.Select(license => new TrialLicenseInformation
            {
                CounterName = license.CounterName,
                AuditedSystemGuid = license.AuditedSystem,
                LicenseName = license.CompanyName,
                LicenseExpirationDate = license.LastTrialExpirationDate.Value,
            });
        }

        /// <summary>
        /// A license is new when it is of trial type, has a trial expiration date, and its counter
        /// name is not a key of the sent node. A null sent node or a null child dictionary makes
        /// the last test pass.
        /// </summary>
        private static bool CheckIsNewTrialLicense(LicenseInfo license, IACNode sentTrialLicenseCounters)
        {
            return license.Type == LicenseInfo.LicenseType.Trial &&
                   license.LastTrialExpirationDate.HasValue &&
                   sentTrialLicenseCounters?.ChildrenDict?.ContainsKey(license.CounterName) != true;
        }

        /// <summary>
        /// Adds the counter node or reuses it, then sets its attributes. A counter that is already
        /// cached has its expiration date, audited system and company name overwritten.
        /// </summary>
        private static void CreateTrialLicense(
            IACNode cachedTrialLicenseCounters, TrialLicenseInformation license)
        {
            var node = cachedTrialLicenseCounters.CheckChildByName(license.CounterName) ??
                       cachedTrialLicenseCounters.AddChild(license.CounterName,
                           TrialLicenseConfigurationConstants.CounterNodeClass);

            // Converted to UTC before formatting, which matches the UTC comparisons in
            // RemoveExpiredTrialLicenses and the ToLocalTime conversion in RetrieveTrialLicense.
            var inUtcTime = license.LicenseExpirationDate.ToUniversalTime();
            var dateToString = IsoDateTimeParser.ToString(inUtcTime);
            node.SetAttribute(TrialLicenseConfigurationConstants.ExpiredDateKeyName,
                dateToString);

            node.SetAttribute(TrialLicenseConfigurationConstants.AuditedSystemAttName,
                license.AuditedSystemGuid);
            node.SetAttribute(TrialLicenseConfigurationConstants.LicenseCompanyNameAttName,
                license.LicenseName);
        }

        /// <summary>
        /// Parses each child's stored expiration date and removes the child once that moment is at
        /// or before the current UTC time.
        /// </summary>
        private static void RemoveExpiredTrialLicenses(IACNode sentTrialLicenses)
        {
            if (sentTrialLicenses?.ChildrenDict == null)
            {
                return;
            }

            foreach (var node in sentTrialLicenses.ChildrenDict)
            {
                var expiredDate =
                    IsoDateTimeParser.Parse(node.Value.GetAttributeString(
                        TrialLicenseConfigurationConstants.ExpiredDateKeyName));

                if (expiredDate > DateTime.UtcNow)
                {
                    continue;
                }

                sentTrialLicenses.RemoveChild(node.Value);
            }
        }

        /// <summary>
        /// Rebuilds a TrialLicenseInformation from a cached node. The counter name comes from the
        /// node name and the other fields come from its attributes.
        /// </summary>
        private static TrialLicenseInformation RetrieveTrialLicense(IACNode node)
        {
            var expiredDateAsString =
                node.GetAttributeString(TrialLicenseConfigurationConstants.ExpiredDateKeyName);

            var trialLicense =
                new TrialLicenseInformation
                {
                    CounterName = node.Name,
                    AuditedSystemGuid =
                        node.GetAttributeGuid(TrialLicenseConfigurationConstants.AuditedSystemAttName),
                    LicenseName =
                        node.GetAttributeString(TrialLicenseConfigurationConstants
                            .LicenseCompanyNameAttName),
                };

            var expiratedUtc = IsoDateTimeParser.Parse(expiredDateAsString);
            // Stored as UTC; converted back to local time so callers see the same kind of value
            // that was passed in when the license was cached.
            trialLicense.LicenseExpirationDate = expiratedUtc.ToLocalTime();

            return trialLicense;
        }
    }
}
