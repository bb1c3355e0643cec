/*
 * Hands out a typed, disposable consumer for each kind of common snapshot entity, such as farms,
 * levels, principals and policies. Each getter passes three things to the shared helper: the
 * matching path from the stored CommonPath, the one context policy given at construction, and that
 * entity type's ConvertToCsv method. The class keeps no per-consumer state, so getters can be
 * called in any order and more than once.
 */
using System.IO;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.PathResolver;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
    /// <summary>
    /// Implements ICommonWriter by sending every entity kind through one helper, so a new entity
    /// kind needs only a path, a ConvertToCsv method and a getter like the ones below.
    /// </summary>
    internal class CommonSnapshotWriterZipArchive : ICommonWriter
    {
        /// <summary>
        /// One policy serves every consumer this class returns; it is set only in the constructor.
        /// </summary>
        private IContextCreationPolicy<Stream, string> contextPolicy;
        /// <summary>
        /// Supplies the target path for each entity kind; each getter reads exactly one of its
        /// properties.
        /// </summary>
        private CommonPath commonPath;

        /// <summary>
        /// Throw.IfNullElseReturn rejects a null argument with the given message and otherwise
        /// returns it, so both fields are non-null for every getter.
        /// </summary>
        public CommonSnapshotWriterZipArchive(CommonPath path, IContextCreationPolicy<Stream, string> policy)
        {
            commonPath = Throw.IfNullElseReturn(path, "Common snapshot path is null");
            contextPolicy = Throw.IfNullElseReturn(policy, "Context policy is null");
        }

        /// <summary>
        /// The consumer is returned without being stored, so disposing it falls to the caller.
        /// </summary>
        public IDisposableConsumer<Farm> GetFarmConsumer()
        {
            return Helper.GetZipArchiveDisposableConsumer<Farm>(commonPath.Farm, contextPolicy, Farm.ConvertToCsv);
        }

        public IDisposableConsumer<Level> GetLevelConsumer()
        {
            return Helper.GetZipArchiveDisposableConsumer<Level>(commonPath.Level, contextPolicy, Level.ConvertToCsv);
        }

        public IDisposableConsumer<PermissionPolicy> GetPolicyConsumer()
        {
            return Helper.GetZipArchiveDisposableConsumer<PermissionPolicy>(commonPath.Policy, contextPolicy, PermissionPolicy.ConvertToCsv);
        }

        public IDisposableConsumer<Principal> GetPrincipalConsumer()
        {
            return Helper.GetZipArchiveDisposableConsumer<Principal>(commonPath.Principal, contextPolicy, Principal.ConvertToCsv);
        }

        public IDisposableConsumer<AlternateUrl> GetAlternateUrlConsumer()
        {
            return Helper.GetZipArchiveDisposableConsumer<AlternateUrl>(commonPath.AlternateUrl, contextPolicy, AlternateUrl.ConvertToCsv);
        }

        /// <summary>
        /// Metrics go through the same helper with their own path and converter, just like the
        /// entity records.
        /// </summary>
        public IDisposableConsumer<CommonMetrics> GetCommonMetricsConsumer()
        {
            return Helper.GetZipArchiveDisposableConsumer<CommonMetrics>(commonPath.CommonMetrics, contextPolicy, CommonMetrics.ConvertToCsv);
        }

        public IDisposableConsumer<WebApplication> GetWebApplicationConsumer()
        {
            return Helper.GetZipArchiveDisposableConsumer<WebApplication>(commonPath.WebApplication, contextPolicy, WebApplication.ConvertToCsv);
        }

        public IDisposableConsumer<SiteCollection> GetSiteCollectionConsumer()
        {
            return Helper.GetZipArchiveDisposableConsumer<SiteCollection>(commonPath.SiteCollection, contextPolicy, SiteCollection.ConvertToCsv);
        }

        /// <summary>
        /// The path comes from the AnonymousPolicy property, while the records and converter are of
        /// type Anonymous.
        /// </summary>
        public IDisposableConsumer<Anonymous> GetAnonymousPolicyConsumer()
        {
            return Helper.GetZipArchiveDisposableConsumer<Anonymous>(commonPath.AnonymousPolicy, contextPolicy, Anonymous.ConvertToCsv);
        }

        public IDisposableConsumer<PrincipalPolicy> GetPrincipalPolicyConsumer()
        {
            return Helper.GetZipArchiveDisposableConsumer<PrincipalPolicy>(commonPath.PrincipalPolicy, contextPolicy, PrincipalPolicy.ConvertToCsv);
        }

        public IDisposableConsumer<TransitPrincipal> GetTransitPrincipalConsumer()
        {
            return Helper.GetZipArchiveDisposableConsumer<TransitPrincipal>(commonPath.TransitPrincipal, contextPolicy, TransitPrincipal.ConvertToCsv);
        }

        public IDisposableConsumer<WebApplicationZone> GetWebApplicationZoneConsumer()
        {
            return Helper.GetZipArchiveDisposableConsumer<WebApplicationZone>(commonPath.WebApplicationZone, contextPolicy, WebApplicationZone.ConvertToCsv);
        }

        public IDisposableConsumer<PrincipalMembership> GetPrincipalMembershipConsumer()
        {
            return Helper.GetZipArchiveDisposableConsumer<PrincipalMembership>(commonPath.PrincipalMembership, contextPolicy,
                PrincipalMembership.ConvertToCsv);
        }

        /// <summary>
        /// Same pattern as the other getters; only the path property and the converter change.
        /// </summary>
        public IDisposableConsumer<PrincipalPolicyPermission> GetPrincipalPolicyPermissionConsumer()
        {
            return Helper.GetZipArchiveDisposableConsumer<PrincipalPolicyPermission>(commonPath.PrincipalPolicyPermission, contextPolicy,
                PrincipalPolicyPermission.ConvertToCsv);
        }
    }
}
