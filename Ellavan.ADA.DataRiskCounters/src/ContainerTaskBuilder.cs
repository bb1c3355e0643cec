/*
 * Turns one container's configuration into a list of report collectors that all share a single
 * ReportDataProvider. BuildTasks goes over the enabled profiles once for each of five report types
 * and reads one setting from each profile's items, found by a resource-string name. A profile is
 * skipped when that setting is missing or, for numeric settings, does not parse as an int. Most
 * collectors are paired with a CachedSnapshotWrapper. Each kind of snapshot is created the first
 * time it is needed and then reused by later collectors for the same container. BuildDefaultTasks
 * builds a fixed set with 30, 90 and 180 day windows and needs no profiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.StateInTimeUpload;

internal sealed class ContainerTaskBuilder
{
    /// <summary>
    /// profiles is filtered five separate times, so it must be safe to enumerate more than once.
    /// Profiles whose settings match none of the five types produce nothing.
    /// </summary>
    internal static IEnumerable<Collector> BuildTasks(
        CommonContainerConfiguration containerConfiguration,
        IEnumerable<ProfileState> profiles)
    {
        var collectors = new List<Collector>();
        var dataProvider = new ReportDataProvider(containerConfiguration);
        // The three snapshots start as null and are shared across the loops below:
        // configurationSnapshot by the accessible-files and stale-files loops, usersSnapshot by
        // the two users loops, and alertSnapshot only by the stale-access loop.
        CachedSnapshotWrapper configurationSnapshot = null;
        CachedSnapshotWrapper usersSnapshot = null;
        CachedSnapshotWrapper alertSnapshot = null;

        // reports on who can access sensitive files
        foreach (ProfileState profile in profiles
            .Where(p => p.GetSettings() == SensitiveDataReportType.SensitiveFilesAccessibleBy && p.GetIsEnabled()))
        {
            // The first item whose name matches, ignoring case, wins; any later duplicates are
            // ignored.
            NamedValue entry = profile.GetItems()
                .FirstOrDefault(item => item.GetName().Equals(ResourceStrings.GetString(761928115), StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                continue;
            }

            // The entry value is passed on as a string without parsing, so any value, including an
            // empty one, is accepted here.
            var report = new SensitiveFilesAccessReport(
                profile.GetProfileName(),
                containerConfiguration.AuditSystemSettings.ContainerName,
                entry.GetValue(),
                dataProvider);

            // Only the first qualifying profile creates the configuration snapshot; later ones
            // reuse it.
            if (configurationSnapshot == null)
            {
                configurationSnapshot = new CachedSnapshotWrapper(
                    new ConfigurationMessage(
                        ResourceStrings.GetString(761928934),
                        containerConfiguration.AuditSystemSettings.ContainerName,
                        dataProvider));
            }

            collectors.Add(new CompositeCollector(report, configurationSnapshot));
        }

        // reports on users with permissions to sensitive stale files or folders
        foreach (ProfileState profile in profiles
            .Where(p => p.GetSettings() == SensitiveDataReportType.UsersWithPermissionsToSensitiveStaleFilesOrFolders && p.GetIsEnabled()))
        {
            NamedValue entry = profile.GetItems()
                .FirstOrDefault(item => item.GetName().Equals(ResourceStrings.GetString(761928901), StringComparison.OrdinalIgnoreCase));
            int days;
            // A value that does not parse, such as "thirty" or an empty string, skips the profile
            // silently. A negative number such as -5 still parses and is passed on.
            if (entry != null && int.TryParse(entry.GetValue(), out days))
            {
                var report = new StaleSensitiveAccessReport(
                    profile.GetProfileName(),
                    containerConfiguration.AuditSystemSettings.ContainerName,
                    days,
                    dataProvider);

                // The alert snapshot takes the name of the first qualifying profile, and later
                // profiles reuse it under that name.
                if (alertSnapshot == null)
                {
                    alertSnapshot = new CachedSnapshotWrapper(
                        new AlertMessage(
                            profile.GetProfileName(),
                            containerConfiguration.AuditSystemSettings.ContainerName,
                            dataProvider));
                }

                // These reports are wrapped in FallbackDataSource, not CompositeCollector like the
                // other report types.
                collectors.Add(new FallbackDataSource(report, alertSnapshot));
            }
        }

        // reports on users with permissions to sensitive files
        foreach (ProfileState profile in profiles
            .Where(p => p.GetSettings() == SensitiveDataReportType.UsersWithPermissionsToSensitiveFiles && p.GetIsEnabled()))
        {
            NamedValue entry = profile.GetItems()
                .FirstOrDefault(item => item.GetName().Equals(ResourceStrings.GetString(761928552), StringComparison.OrdinalIgnoreCase));
            int accountOptions;
            // The parsed integer is cast to AccountOptions with no range check, so for example 7
            // becomes an AccountOptions value even if no member is named for it.
            if (entry != null && int.TryParse(entry.GetValue(), out accountOptions))
            {
                var check = new UsersWithPermissionsCheck(
                    profile.GetProfileName(),
                    containerConfiguration.AuditSystemSettings.ContainerName,
                    (AccountOptions)accountOptions,
                    dataProvider);

                if (usersSnapshot == null)
                {
                    // The shared snapshot always uses default(AccountOptions), whatever option the
                    // profile set, so profiles with options 1 and 2 both pair with the same
                    // snapshot.
                    usersSnapshot = new CachedSnapshotWrapper(
                        new UsersWithPermissionsCheck(
                            profile.GetProfileName(),
                            containerConfiguration.AuditSystemSettings.ContainerName,
                            default(AccountOptions),
                            dataProvider));
                }

                collectors.Add(new CompositeCollector(check, usersSnapshot));
            }
        }

        // reports on inactive users with permissions to sensitive files
        foreach (ProfileState profile in profiles
            .Where(p => p.GetSettings() == SensitiveDataReportType.InactiveUsersWithPermissionsToSensitiveFiles && p.GetIsEnabled()))
        {
            NamedValue entry = profile.GetItems()
                .FirstOrDefault(item => item.GetName().Equals(ResourceStrings.GetString(761928917), StringComparison.OrdinalIgnoreCase));
            int days;
            if (entry != null && int.TryParse(entry.GetValue(), out days))
            {
                var report = new InactiveSensitiveAccessReport(
                    profile.GetProfileName(),
                    containerConfiguration.AuditSystemSettings.ContainerName,
                    days,
                    dataProvider);

                // If the previous loop already created usersSnapshot it is reused here. Otherwise
                // it is built here with the same default options, so the loop order decides whose
                // profile name it carries.
                if (usersSnapshot == null)
                {
                    usersSnapshot = new CachedSnapshotWrapper(
                        new UsersWithPermissionsCheck(
                            profile.GetProfileName(),
                            containerConfiguration.AuditSystemSettings.ContainerName,
                            default(AccountOptions),
                            dataProvider));
                }

                collectors.Add(new CompositeCollector(report, usersSnapshot));
            }
        }

        // reports on sensitive stale files
        foreach (ProfileState profile in profiles
            .Where(p => p.GetSettings() == SensitiveDataReportType.SensitiveStaleFiles && p.GetIsEnabled()))
        {
            // Looks up the same item name as the stale-access loop, so one setting name serves
            // both report types.
            NamedValue entry = profile.GetItems()
                .FirstOrDefault(item => item.GetName().Equals(ResourceStrings.GetString(761928901), StringComparison.OrdinalIgnoreCase));
            int days;
            if (entry != null && int.TryParse(entry.GetValue(), out days))
            {
                var check = new SensitiveStaleFilesCheck(
                    profile.GetProfileName(),
                    containerConfiguration.AuditSystemSettings.ContainerName,
                    days,
                    dataProvider);

                // Reuses the configuration snapshot from the accessible-files loop when that loop
                // created one.
                if (configurationSnapshot == null)
                {
                    configurationSnapshot = new CachedSnapshotWrapper(
                        new ConfigurationMessage(
                            ResourceStrings.GetString(761928934),
                            containerConfiguration.AuditSystemSettings.ContainerName,
                            dataProvider));
                }

                collectors.Add(new CompositeCollector(check, configurationSnapshot));
            }
        }

        // Collectors come out grouped by report type in the order of the loops, and within a type
        // in profile order.
        return collectors;
    }

    /// <summary>
    /// Always returns 13 collectors. Five of them are CompositeCollectors sharing one eagerly
    /// created configuration snapshot; the stale-access, users and inactive-users collectors are
    /// added without any snapshot.
    /// </summary>
    internal static IEnumerable<Collector> BuildDefaultTasks(CommonContainerConfiguration containerConfiguration)
    {
        var dataProvider = new ReportDataProvider(containerConfiguration);
        var collectors = new List<Collector>();
        string containerName = containerConfiguration.AuditSystemSettings.ContainerName;

        var firstAccessReport = new SensitiveFilesAccessReport(
            ResourceStrings.GetString(761928842), containerName, ResourceStrings.GetString(761928885), dataProvider);
        var secondAccessReport = new SensitiveFilesAccessReport(
            ResourceStrings.GetString(761928771), containerName, ResourceStrings.GetString(761928813), dataProvider);
        var configurationSnapshot = new CachedSnapshotWrapper(
            new ConfigurationMessage(ResourceStrings.GetString(761928934), containerName, dataProvider));

        // Both access reports pair with the same snapshot instance, as do the three stale-file
        // checks below.
        collectors.Add(new CompositeCollector(firstAccessReport, configurationSnapshot));
        collectors.Add(new CompositeCollector(secondAccessReport, configurationSnapshot));

        // Unlike in BuildTasks, stale-access reports are added directly, with no
        // FallbackDataSource or alert snapshot.
        collectors.Add(new StaleSensitiveAccessReport(ResourceStrings.GetString(761928826), containerName, 30, dataProvider));
        collectors.Add(new StaleSensitiveAccessReport(ResourceStrings.GetString(761928759), containerName, 90, dataProvider));
        collectors.Add(new StaleSensitiveAccessReport(ResourceStrings.GetString(761929200), containerName, 180, dataProvider));

        // The option values are cast straight from integers, with no profile setting involved.
        collectors.Add(new UsersWithPermissionsCheck(ResourceStrings.GetString(761929132), containerName, (AccountOptions)2, dataProvider));
        collectors.Add(new UsersWithPermissionsCheck(ResourceStrings.GetString(761929073), containerName, (AccountOptions)1, dataProvider));

        collectors.Add(new InactiveSensitiveAccessReport(ResourceStrings.GetString(761929019), containerName, 30, dataProvider));
        collectors.Add(new InactiveSensitiveAccessReport(ResourceStrings.GetString(761926382), containerName, 90, dataProvider));
        collectors.Add(new InactiveSensitiveAccessReport(ResourceStrings.GetString(761926309), containerName, 180, dataProvider));

        var staleFilesCheck30 = new SensitiveStaleFilesCheck(ResourceStrings.GetString(761926235), containerName, 30, dataProvider);
        var staleFilesCheck90 = new SensitiveStaleFilesCheck(ResourceStrings.GetString(761926263), containerName, 90, dataProvider);
        var staleFilesCheck180 = new SensitiveStaleFilesCheck(ResourceStrings.GetString(761926163), containerName, 180, dataProvider);

        collectors.Add(new CompositeCollector(staleFilesCheck30, configurationSnapshot));
        collectors.Add(new CompositeCollector(staleFilesCheck90, configurationSnapshot));
        collectors.Add(new CompositeCollector(staleFilesCheck180, configurationSnapshot));

        return collectors;
    }
}
