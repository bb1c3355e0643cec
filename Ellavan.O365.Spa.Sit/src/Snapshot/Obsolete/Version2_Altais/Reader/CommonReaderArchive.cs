/*
 * Reads the parts of an archived snapshot's common data, such as tenant, version, principals,
 * sharing lists and site collections, through one shared helper. Each getter passes three things
 * to Helper.GetZipArchiveEnumerable: the entry path from CommonPath, a stream creation policy, and
 * a converter that turns a string into one value. Single-value getters take the first converted
 * item, and collection getters return the enumerable as it is. Both fields are set once in the
 * constructor and are read by every getter, so calls can come in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Reader
{
    /// <summary>
    /// Implements ICommonReader over an archive, using the entry paths held in CommonPath.
    /// </summary>
    internal class CommonReaderArchive : ICommonReader
    {
        /// <summary>
        /// Holds the entry path for each kind of common data, one property per getter.
        /// </summary>
        private readonly CommonPath commonPath;
        /// <summary>
        /// The unwrapped policy, used for version, snapshot info, the principal ID lists and the
        /// domain lists; the other getters wrap it first with the header-discarding decorator.
        /// </summary>
        private readonly IContextCreationPolicy<StreamReader, string> streamCreationPolicy;

        /// <exception cref="ArgumentNullException"><paramref name="commonPath"/> is <c>null</c> -or- <paramref name="streamCreationPolicy"/> is <c>null</c>.</exception>
        public CommonReaderArchive(CommonPath commonPath, IContextCreationPolicy<StreamReader, string> streamCreationPolicy)
        {
            // Null arguments fail here, at construction, rather than later inside a getter.
            this.commonPath = Throw.IfNullElseReturn(commonPath, nameof(commonPath));
            this.streamCreationPolicy = Throw.IfNullElseReturn(streamCreationPolicy, nameof(streamCreationPolicy));
        }

        /// <summary>
        /// FirstOrDefault keeps only the first converted item and returns the type's default value
        /// when the entry yields no items.
        /// </summary>
        public Tenant GetTenant() => Helper.GetZipArchiveEnumerable(commonPath.Tenant, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(streamCreationPolicy), Tenant.ConvertFromCsv).FirstOrDefault();

        /// <summary>
        /// CsvConverter.ToVersion is given the plain policy, without the header-discarding
        /// decorator that GetTenant applies.
        /// </summary>
        public Version GetVersion() => Helper.GetZipArchiveEnumerable(commonPath.Version, streamCreationPolicy, CsvConverter.ToVersion).FirstOrDefault();

        public SnapshotInfo GetSnapshotInfo() => Helper.GetZipArchiveEnumerable(commonPath.SnapshotInfo, streamCreationPolicy, SnapshotInfo.ConvertFromCsv).FirstOrDefault();

        public CommonMetrics GetCommonMetrics() => Helper.GetZipArchiveEnumerable(commonPath.CommonMetric, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(streamCreationPolicy), CommonMetrics.ConvertFromCsv).FirstOrDefault();

        /// <summary>
        /// A fresh decorator is built on each call, and the result goes back to the caller without
        /// being taken apart.
        /// </summary>
        public IEnumerable<Level> GetLevels() => Helper.GetZipArchiveEnumerable(commonPath.Level, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(streamCreationPolicy), Level.ConvertFromCsv);

        public IEnumerable<PrincipalMembership> GetPrincipalMemberships()
            => Helper.GetZipArchiveEnumerable(commonPath.PrincipalMembership, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(streamCreationPolicy), PrincipalMembership.ConvertFromCsv);

        public IEnumerable<Principal> GetPrincipals()
            => Helper.GetZipArchiveEnumerable(commonPath.Principal, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(streamCreationPolicy), Principal.ConvertFromCsv);

        public IEnumerable<TransitPrincipal> GetTransitPrincipals()
            => Helper.GetZipArchiveEnumerable(commonPath.TransitPrincipal, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(streamCreationPolicy), TransitPrincipal.ConvertFromCsv);

        /// <summary>
        /// Every string passed to int.Parse must be a valid integer; otherwise int.Parse throws
        /// FormatException while the result is being enumerated.
        /// </summary>
        public IEnumerable<int> GetPrincipalsCanShareUsers()
            => Helper.GetZipArchiveEnumerable(commonPath.PrincipalCanShareUsers, streamCreationPolicy, int.Parse);

        public IEnumerable<int> GetPrincipalsCanShareUsersAndAnonymous()
            => Helper.GetZipArchiveEnumerable(commonPath.PrincipalCanShareUsersAndAnonymous, streamCreationPolicy, int.Parse);

        /// <summary>
        /// The identity converter returns each string unchanged, so domain entries are neither
        /// trimmed nor validated.
        /// </summary>
        public IEnumerable<string> GetSharingDomainAllowList() => Helper.GetZipArchiveEnumerable(commonPath.SharingDomainAllowList, streamCreationPolicy, (s) => s);

        public IEnumerable<string> GetSharingDomainBlockList() => Helper.GetZipArchiveEnumerable(commonPath.SharingDomainBlockList, streamCreationPolicy, (s) => s);

        public IEnumerable<SiteCollection> GetSiteCollections()
            => Helper.GetZipArchiveEnumerable(commonPath.SiteCollection, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(streamCreationPolicy), SiteCollection.ConvertFromCsv);

        public IEnumerable<SnapshotProcessorInfo> GetUsedProcessors()
            => Helper.GetZipArchiveEnumerable(commonPath.UsedProcessors, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(streamCreationPolicy), SnapshotProcessorInfo.ConvertFromCsv);

        public IEnumerable<PrincipalToSourceRelation> GetPrincipalToSourceRelations()
            => Helper.GetZipArchiveEnumerable(commonPath.PrincipalToSourceRelations, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(streamCreationPolicy), PrincipalToSourceRelation.ConvertFromCsv);

        /// <summary>
        /// Follows the same decorated-policy pattern as GetPrincipals and GetSiteCollections, with
        /// only the entry path and the converter changed.
        /// </summary>
        public IEnumerable<WindowsActiveDirectoryPrincipalSource> GetWindowsActiveDirectoryPrincipalSources()
            => Helper.GetZipArchiveEnumerable(commonPath.WindowsActiveDirectoryPrincipalSources, Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(streamCreationPolicy), WindowsActiveDirectoryPrincipalSource.ConvertFromCsv);
    }
}
