/*
 * Supplies disposable consumers that write each snapshot entity kind as CSV, each bound to the
 * matching member of the CommonPath given at construction. Every getter asks that path member for
 * a consumer and passes it the entity type's own ConvertToCsv converter. Farm and common metrics
 * consumers are wrapped in a put-limit decorator with a limit of 1, and level consumers in a
 * distinct decorator. The path is the only state, and it is shared by all getters.
 */
using System;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.PathResolver;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
    internal class CommonWriter : ICommonWriter
    {
        private readonly CommonPath _path;

        public CommonWriter(CommonPath path)
        {
            // Every getter dereferences _path, so a null path is rejected here at construction
            // instead of failing on the first getter call.
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            _path = path;
        }

        public IDisposableConsumer<Farm> GetFarmConsumer()
        {
            // Each call wraps a fresh farm CSV consumer in a new put-limit decorator with a limit
            // of 1; only this getter and the common metrics getter use that wrapping.
            return new DisposableConsumerPutLimitDecorator<Farm>(_path.Farm.GetDisposableConsumer<Farm>(Farm.ConvertToCsv), 1);
        }

        public IDisposableConsumer<Level> GetLevelConsumer()
        {
            // Level is the only kind sent through the distinct decorator before it reaches its CSV
            // consumer.
            return new DisposableConsumerLevelDistinctDecorator(_path.Level.GetDisposableConsumer<Level>(Level.ConvertToCsv));
        }

        public IDisposableConsumer<PermissionPolicy> GetPolicyConsumer()
        {
            // From here on, getters without a decorator return the path member's consumer as it
            // is.
            return _path.Policy.GetDisposableConsumer<PermissionPolicy>(PermissionPolicy.ConvertToCsv);
        }

        public IDisposableConsumer<Principal> GetPrincipalConsumer()
        {
            return _path.Principal.GetDisposableConsumer<Principal>(Principal.ConvertToCsv);
        }

        public IDisposableConsumer<PrincipalMembership> GetPrincipalMembershipConsumer()
        {
            return _path.PrincipalMembership.GetDisposableConsumer<PrincipalMembership>(PrincipalMembership.ConvertToCsv);
        }

        public IDisposableConsumer<AlternateUrl> GetAlternateUrlConsumer()
        {
            return _path.AlternateUrl.GetDisposableConsumer<AlternateUrl>(AlternateUrl.ConvertToCsv);
        }

        public IDisposableConsumer<CommonMetrics> GetCommonMetricsConsumer()
        {
            // Uses the same put-limit wrapping with a limit of 1 as the farm consumer.
            return
                new DisposableConsumerPutLimitDecorator<CommonMetrics>(
                    _path.CommonMetrics.GetDisposableConsumer<CommonMetrics>(CommonMetrics.ConvertToCsv), 1);
        }

        public IDisposableConsumer<Anonymous> GetAnonymousPolicyConsumer()
        {
            return _path.AnonymousPolicy.GetDisposableConsumer<Anonymous>(Anonymous.ConvertToCsv);
        }

        public IDisposableConsumer<PrincipalPolicy> GetPrincipalPolicyConsumer()
        {
            return _path.PrincipalPolicy.GetDisposableConsumer<PrincipalPolicy>(PrincipalPolicy.ConvertToCsv);
        }

        public IDisposableConsumer<TransitPrincipal> GetTransitPrincipalConsumer()
        {
            return _path.TransitPrincipal.GetDisposableConsumer<TransitPrincipal>(TransitPrincipal.ConvertToCsv);
        }

        public IDisposableConsumer<SiteCollection> GetSiteCollectionConsumer()
        {
            return _path.SiteCollection.GetDisposableConsumer<SiteCollection>(SiteCollection.ConvertToCsv);
        }

        public IDisposableConsumer<WebApplication> GetWebApplicationConsumer()
        {
            return _path.WebApplication.GetDisposableConsumer<WebApplication>(WebApplication.ConvertToCsv);
        }

        public IDisposableConsumer<WebApplicationZone> GetWebApplicationZoneConsumer()
        {
            return _path.WebApplicationZone.GetDisposableConsumer<WebApplicationZone>(WebApplicationZone.ConvertToCsv);
        }

        public IDisposableConsumer<PrincipalPolicyPermission> GetPrincipalPolicyPermissionConsumer()
        {
            return _path.PrincipalPolicyPermission.GetDisposableConsumer<PrincipalPolicyPermission>(PrincipalPolicyPermission.ConvertToCsv);
        }
    }
}
