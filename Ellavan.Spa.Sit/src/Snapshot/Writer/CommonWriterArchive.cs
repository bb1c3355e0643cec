/*
 * Wraps another ICommonWriter so that each consumer it returns has first been passed through
 * DecorateArchive. Every getter takes the same path: it asks the inner writer for its consumer of
 * that entity type, then decorates the result with that entity's property from CommonPath, plus
 * the ZipArchiveStream, lock policy and encoding given to the constructor. All decorated consumers
 * receive the same stream and lock policy instances, so consumers for different entity types share
 * them. The class keeps no other state and needs no call order beyond construction.
 */
using Ellavan.Common.CollectorStatistics;
using Ellavan.Common.Compression;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.PathResolver;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
    /// <summary>
    /// Implements the same interface it wraps, so it can stand in wherever the inner writer is
    /// expected.
    /// </summary>
    internal class CommonWriterArchive : ICommonWriter
    {
        /// <summary>
        /// Each argument passes through a Throw guard before it is stored, and all fields are
        /// readonly, so the getters never recheck them.
        /// </summary>
        public CommonWriterArchive(ICommonWriter commonWriter, CommonPath commonPath, ZipArchiveStream zipArchiveStream,
            ILockPolicy lockProvider, string encoding)
        {
            _commonPath = Throw.IfNullElseReturn(commonPath, nameof(commonPath));
            _commonImpl = Throw.IfNullElseReturn(commonWriter, nameof(commonWriter));
            _lockProvider = Throw.IfNullElseReturn(lockProvider, nameof(lockProvider));
            _zaStream = Throw.IfNullElseReturn(zipArchiveStream, nameof(zipArchiveStream));
            // Encoding is the only argument checked with the null-or-empty guard; the others use
            // the null-only guard.
            _encoding = Throw.IfNullOrEmptyElseReturn(encoding, nameof(encoding));
        }

        public IDisposableConsumer<Farm> GetFarmConsumer()
        {
            // Each getter pairs the inner getter with the CommonPath property of the same entity
            // name, here Farm with Farm.
            return _commonImpl.GetFarmConsumer().DecorateArchive(_commonPath.Farm, _zaStream, _lockProvider, _encoding);
        }

        public IDisposableConsumer<Level> GetLevelConsumer()
        {
            return _commonImpl.GetLevelConsumer().DecorateArchive(_commonPath.Level, _zaStream, _lockProvider, _encoding);
        }

        public IDisposableConsumer<PermissionPolicy> GetPolicyConsumer()
        {
            return _commonImpl.GetPolicyConsumer().DecorateArchive(_commonPath.Policy, _zaStream, _lockProvider, _encoding);
        }

        public IDisposableConsumer<Principal> GetPrincipalConsumer()
        {
            return _commonImpl.GetPrincipalConsumer().DecorateArchive(_commonPath.Principal, _zaStream, _lockProvider, _encoding);
        }

        public IDisposableConsumer<PrincipalMembership> GetPrincipalMembershipConsumer()
        {
            return _commonImpl.GetPrincipalMembershipConsumer()
                .DecorateArchive(_commonPath.PrincipalMembership, _zaStream, _lockProvider, _encoding);
        }

        public IDisposableConsumer<AlternateUrl> GetAlternateUrlConsumer()
        {
            return _commonImpl.GetAlternateUrlConsumer().DecorateArchive(_commonPath.AlternateUrl, _zaStream, _lockProvider,
                _encoding);
        }

        public IDisposableConsumer<CommonMetrics> GetCommonMetricsConsumer()
        {
            return _commonImpl.GetCommonMetricsConsumer()
                .DecorateArchive(_commonPath.CommonMetrics, _zaStream, _lockProvider, _encoding);
        }

        /// <summary>
        /// The path is chosen by the method name, AnonymousPolicy, while the consumer's element
        /// type is Anonymous.
        /// </summary>
        public IDisposableConsumer<Anonymous> GetAnonymousPolicyConsumer()
        {
            return _commonImpl.GetAnonymousPolicyConsumer()
                .DecorateArchive(_commonPath.AnonymousPolicy, _zaStream, _lockProvider, _encoding);
        }

        public IDisposableConsumer<PrincipalPolicy> GetPrincipalPolicyConsumer()
        {
            return _commonImpl.GetPrincipalPolicyConsumer()
                .DecorateArchive(_commonPath.PrincipalPolicy, _zaStream, _lockProvider, _encoding);
        }

        public IDisposableConsumer<TransitPrincipal> GetTransitPrincipalConsumer()
        {
            return _commonImpl.GetTransitPrincipalConsumer()
                .DecorateArchive(_commonPath.TransitPrincipal, _zaStream, _lockProvider, _encoding);
        }

        public IDisposableConsumer<SiteCollection> GetSiteCollectionConsumer()
        {
            return _commonImpl.GetSiteCollectionConsumer()
                .DecorateArchive(_commonPath.SiteCollection, _zaStream, _lockProvider, _encoding);
        }

        public IDisposableConsumer<WebApplication> GetWebApplicationConsumer()
        {
            return _commonImpl.GetWebApplicationConsumer()
                .DecorateArchive(_commonPath.WebApplication, _zaStream, _lockProvider, _encoding);
        }

        public IDisposableConsumer<WebApplicationZone> GetWebApplicationZoneConsumer()
        {
            return _commonImpl.GetWebApplicationZoneConsumer()
                .DecorateArchive(_commonPath.WebApplicationZone, _zaStream, _lockProvider, _encoding);
        }

        public IDisposableConsumer<PrincipalPolicyPermission> GetPrincipalPolicyPermissionConsumer()
        {
            // Like every other getter, this one returns the decorated consumer, never the inner
            // one directly.
            return _commonImpl.GetPrincipalPolicyPermissionConsumer().DecorateArchive(_commonPath.PrincipalPolicyPermission, _zaStream,
                _lockProvider, _encoding);
        }

        /// <summary>
        /// Source of the undecorated consumers; this class only adds the archive decoration on top.
        /// </summary>
        private readonly ICommonWriter _commonImpl;
        private readonly CommonPath _commonPath;
        /// <summary>
        /// A single stream instance is handed to every decorated consumer, whichever getter created
        /// it.
        /// </summary>
        private readonly ZipArchiveStream _zaStream;
        private readonly ILockPolicy _lockProvider;
        /// <summary>
        /// Kept as a string and forwarded unchanged to each DecorateArchive call.
        /// </summary>
        private readonly string _encoding;
    }
}
