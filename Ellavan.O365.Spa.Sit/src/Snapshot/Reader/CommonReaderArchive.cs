/*
 * Reads the common part of a snapshot from entries of a zip archive, with each entry located by a
 * property of the CommonPath. Every getter passes Helper.GetZipArchiveEnumerable three things: the
 * entry path, a stream creation policy and a converter that turns one line into one value.
 * Single-value getters take the first converted item. Collection getters return the sequence as
 * is. The header-discarding decoration of the policy is applied to the CSV entity entries. It is
 * not applied to the version, snapshot info, integer id lists or domain lists, so for those the
 * first line is treated as data.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;
using Version = System.Version;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader
{
    internal class CommonReaderArchive : ICommonReader
    {
        /// <summary>
        /// Holds the archive entry path for every part of the common snapshot that this reader
        /// exposes.
        /// </summary>
        private readonly CommonPath path;
        /// <summary>
        /// Base policy for opening entry streams; getters that read headed CSV files decorate it
        /// per call, and the stored instance stays undecorated.
        /// </summary>
        private readonly IContextCreationPolicy<StreamReader, string> policy;

        public CommonReaderArchive(CommonPath path, IContextCreationPolicy<StreamReader, string> policy)
        {
            this.path = path.IfNullElseReturn(nameof(path));
            this.policy = policy.IfNullElseReturn(nameof(policy));
        }

        /// <summary>
        /// The header row is discarded first, so the tenant comes from the first data row; an entry
        /// with no data rows yields null through FirstOrDefault.
        /// </summary>
        public Tenant GetTenant()
        {
            return Helper
                .GetZipArchiveEnumerable(path.Tenant, policy.DecorateStreamCreationPolicyWithHeaderDiscarding(), Tenant.ConvertFromCsv)
                .FirstOrDefault();
        }

        /// <summary>
        /// Uses the undecorated policy, so the very first line of the entry is given to
        /// CsvConverter.ToVersion; an empty entry yields null.
        /// </summary>
        public Version GetVersion()
        {
            return Helper
                .GetZipArchiveEnumerable(path.Version, policy, CsvConverter.ToVersion)
                .FirstOrDefault();
        }

        /// <summary>
        /// Like the version, the first line is parsed directly because no header is skipped here.
        /// </summary>
        public SnapshotInfo GetSnapshotInfo()
        {
            return Helper
                .GetZipArchiveEnumerable(path.SnapshotInfo, policy, SnapshotInfo.ConvertFromCsv)
                .FirstOrDefault();
        }

        /// <summary>
        /// Skips the header and keeps only the first data row, ignoring any rows after it.
        /// </summary>
        public CommonMetrics GetCommonMetrics()
        {
            return Helper
                .GetZipArchiveEnumerable(path.CommonMetric, policy.DecorateStreamCreationPolicyWithHeaderDiscarding(), CommonMetrics.ConvertFromCsv)
                .FirstOrDefault();
        }

        /// <summary>
        /// Yields one Level per data row after the header, in file order.
        /// </summary>
        public IEnumerable<Level> GetLevels()
        {
            return Helper.GetZipArchiveEnumerable(path.Level, policy.DecorateStreamCreationPolicyWithHeaderDiscarding(), Level.ConvertFromCsv);
        }

        public IEnumerable<PrincipalMembership> GetPrincipalMemberships()
        {
            return Helper.GetZipArchiveEnumerable(path.PrincipalMembership, policy.DecorateStreamCreationPolicyWithHeaderDiscarding(), PrincipalMembership.ConvertFromCsv);
        }

        public IEnumerable<Principal> GetPrincipals()
        {
            return Helper.GetZipArchiveEnumerable(path.Principal, policy.DecorateStreamCreationPolicyWithHeaderDiscarding(), Principal.ConvertFromCsv);
        }

        public IEnumerable<TransitPrincipal> GetTransitPrincipals()
        {
            return Helper.GetZipArchiveEnumerable(path.TransitPrincipal, policy.DecorateStreamCreationPolicyWithHeaderDiscarding(), TransitPrincipal.ConvertFromCsv);
        }

        /// <summary>
        /// Each line must be a bare integer: int.Parse throws FormatException for text such as a
        /// blank line and OverflowException for values outside the Int32 range.
        /// </summary>
        public IEnumerable<int> GetPrincipalsCanShareUsers()
        {
            return Helper.GetZipArchiveEnumerable(path.PrincipalCanShareUsers, policy, int.Parse);
        }

        public IEnumerable<int> GetPrincipalsCanShareUsersAndAnonymous()
        {
            return Helper.GetZipArchiveEnumerable(path.PrincipalCanShareUsersAndAnonymous, policy, int.Parse);
        }

        /// <summary>
        /// The identity converter returns each line exactly as read, with no trimming or case
        /// change.
        /// </summary>
        public IEnumerable<string> GetSharingDomainAllowList()
        {
            return Helper.GetZipArchiveEnumerable(path.SharingDomainAllowList, policy, line => line);
        }

        public IEnumerable<string> GetSharingDomainBlockList()
        {
            return Helper.GetZipArchiveEnumerable(path.SharingDomainBlockList, policy, line => line);
        }

        /// <summary>
        /// One SiteCollection per data row after the header.
        /// </summary>
        public IEnumerable<SiteCollection> GetSiteCollections()
        {
            return Helper.GetZipArchiveEnumerable(path.SiteCollection, policy.DecorateStreamCreationPolicyWithHeaderDiscarding(), SiteCollection.ConvertFromCsv);
        }

        public IEnumerable<SnapshotProcessorInfo> GetUsedProcessors()
        {
            return Helper.GetZipArchiveEnumerable(path.UsedProcessors, policy.DecorateStreamCreationPolicyWithHeaderDiscarding(), SnapshotProcessorInfo.ConvertFromCsv);
        }

        public IEnumerable<PrincipalToSourceRelation> GetPrincipalToSourceRelations()
        {
            return Helper.GetZipArchiveEnumerable(path.PrincipalToSourceRelations, policy.DecorateStreamCreationPolicyWithHeaderDiscarding(), PrincipalToSourceRelation.ConvertFromCsv);
        }

        public IEnumerable<WindowsActiveDirectoryPrincipalSource> GetWindowsActiveDirectoryPrincipalSources()
        {
            return Helper.GetZipArchiveEnumerable(path.WindowsActiveDirectoryPrincipalSources, policy.DecorateStreamCreationPolicyWithHeaderDiscarding(), WindowsActiveDirectoryPrincipalSource.ConvertFromCsv);
        }
    }
}
