/*
 * Builds a snapshot change provider for one audit system. The GUID picks the Graph or the AD
 * branch. Each branch wraps the task info, snapshot info provider and cancellation token in a
 * SnapshotChangeProvider, but with a different licensed object counter. The Graph branch counts
 * users with an MSP counter built from the domain, its stored MSP folders and the global counting
 * mode. The AD branch counts mailboxes through a filter built from the common settings. Any other
 * GUID yields null.
 */
using System;
using Ellavan.ADA.Collector.Graph;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Licensing;
using Ellavan.ADA.Common.Licensing.ObjectCounters;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.StringsProcessing;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.Workflow.NativeChangeProviders
{
    public static class SnapshotChangeProviderBuilder
    {
        public static INativeChangeProvider BuildSnapshotChangeProvider(
            Guid auditSystemGuid,
            CTaskInfo taskInfo,
            ISnapshotInfoProvider snapshotInfoProvider,
            ActiveDirectoryCommonSettings settings,
            ICancellationToken cancellationToken = null)
        {
            // The ids are compared as Guid values, so the letter case and layout of the id strings
            // do not matter as long as they parse.
            if (auditSystemGuid == new Guid(GraphChangeProvider.AuditSystemId))
            {
                return BuildGraphSnapshotChangeProvider(taskInfo, snapshotInfoProvider, settings, cancellationToken);
            }
            if (auditSystemGuid == new Guid(AdChangeProvider.AuditSystemId))
            {
                return BuildAdSnapshotChangeProvider(taskInfo, snapshotInfoProvider, settings, cancellationToken);
            }
            // An unsupported audit system raises no exception, so callers must handle a null
            // provider.
            return null;
        }

        private static INativeChangeProvider BuildGraphSnapshotChangeProvider(CTaskInfo taskInfo, ISnapshotInfoProvider snapshotInfoProvider,
            ActiveDirectoryCommonSettings settings, ICancellationToken cancellationToken)
        {
            IAdObjectCounter licensedCounter = CreateMspUserCounter(taskInfo.DomainName);
            return new SnapshotChangeProvider(taskInfo, snapshotInfoProvider, licensedCounter, cancellationToken);
        }

        private static INativeChangeProvider BuildAdSnapshotChangeProvider(CTaskInfo taskInfo, ISnapshotInfoProvider snapshotInfoProvider,
            ActiveDirectoryCommonSettings settings, ICancellationToken cancellationToken)
        {
            IAdObjectCounter licensedCounter = CreateMailboxCounter(taskInfo.DomainName, settings);
            return new SnapshotChangeProvider(taskInfo, snapshotInfoProvider, licensedCounter, cancellationToken);
        }

        private static LicensedMailboxCounter CreateMailboxCounter(string domain, ActiveDirectoryCommonSettings settings)
        {
            string str = domain;
            ActiveDirectoryCommonSettings commonSettings = settings;
            return new LicensedMailboxCounter(str, new DefaultCountObjectFilter(commonSettings));
        }

        private static MspLicencedUserCounter CreateMspUserCounter(string domainName)
        {
            // The counting mode comes from the global license counting settings on every build,
            // not from the settings argument.
            LicenseCountingSettings countingSettings = LicenseCountingSettingsManager.GetSettings();
            // The MSP folders are read for the same domain name that the counter is given.
            return new MspLicencedUserCounter(domainName, MspLicenseStorage.ReadFolders(domainName), countingSettings.AdMspCountingMode);
        }
    }
}
