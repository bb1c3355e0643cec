/*
 * Wraps another site collection writer so that each of its twelve consumer getters goes through
 * its own LazyInitializationDisposableProvider instead of calling the target directly. The
 * constructor only builds the providers around factory delegates, and each getter returns whatever
 * its provider's Get hands back. SetMetrics bypasses the providers and goes straight to the
 * target. Dispose releases all twelve providers first and the wrapped writer last, so the target
 * stays undisposed while the consumers taken from it are let go.
 */
using System;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    /// <summary>
    /// Decorator over ISiteCollectionWriter that owns the target: disposing this object also
    /// disposes the writer passed to the constructor.
    /// </summary>
    internal class SiteCollectionWriterCache : ISiteCollectionWriter
    {
        /// <summary>
        /// The null check must come first, because every factory lambda below reads _target when it
        /// runs.
        /// </summary>
        public SiteCollectionWriterCache(ISiteCollectionWriter siteCollectionWriter)
        {
            if (siteCollectionWriter == null)
                throw new ArgumentNullException("siteCollectionWriter");

            // Stored before the providers are built; the lambdas capture this field rather than
            // the parameter, so they call the same target that Dispose later releases.
            _target = siteCollectionWriter;
            // Only a delegate is stored here; _target.GetAdministratorsConsumer is not called
            // during construction, so building the cache opens no consumers on the target.
            _administratorsConsumerProvider =
                new LazyInitializationDisposableProvider<IDisposableConsumer<int>>(
                    () => _target.GetAdministratorsConsumer());
            _sharingDomainAllowListConsumerProvider =
                new LazyInitializationDisposableProvider<IDisposableConsumer<string>>(
                    () => _target.GetSharingDomainAllowListConsumer());
            _sharingDomainBlockListConsumerProvider =
                new LazyInitializationDisposableProvider<IDisposableConsumer<string>>(
                    () => _target.GetSharingDomainBlockListConsumer());
            _spoGroupsConsumerProvider =
                new LazyInitializationDisposableProvider<IDisposableConsumer<SpoGroup>>(
                    () => _target.GetSpoGroupsConsumer());
            _spoObjectsConsumerProvider =
                new LazyInitializationDisposableProvider<IDisposableConsumer<SpoObject>>(
                    () => _target.GetSpoObjectConsumer());
            _sharingLinksConsumerProvider =
                new LazyInitializationDisposableProvider<IDisposableConsumer<SharingLink>>(
                    () => _target.GetSharingLinkConsumer());
            _sharingLinkMembershipsConsumerProvider =
                new LazyInitializationDisposableProvider<IDisposableConsumer<SharingLinkMembership>>(
                    () => _target.GetSharingLinkMembershipConsumer());
            _spoGroupMembershipsConsumerProvider =
                new LazyInitializationDisposableProvider<IDisposableConsumer<SpoGroupMembership>>(
                    () => _target.GetSpoGroupMembershipConsumer());
            _spoGroupPermissionsConsumerProvider =
                new LazyInitializationDisposableProvider<IDisposableConsumer<SpoGroupPermission>>(
                    () => _target.GetSpoGroupPermissionConsumer());
            _principalPermissionsConsumerProvider =
                new LazyInitializationDisposableProvider<IDisposableConsumer<PrincipalPermission>>(
                    () => _target.GetPrincipalPermissionConsumer());
            _objectsSubtreeInfoConsumerProvider =
                new LazyInitializationDisposableProvider<IDisposableConsumer<ObjectsSubtreeInfo>>(
                    () => _target.GetObjectsSubtreeInfoConsumer());
            _effectivePrincipalPermissionsConsumerProvider =
                new LazyInitializationDisposableProvider<IDisposableConsumer<EffectivePrincipalPermission>>(
                    () => _target.GetEffectivePrincipalPermissionsConsumer());
        }

        /// <summary>
        /// Metrics go straight through with no provider in between, so each call reaches the
        /// target.
        /// </summary>
        public void SetMetrics(SiteCollectionMetrics siteCollectionMetrics)
        {
            _target.SetMetrics(siteCollectionMetrics);
        }

        /// <summary>
        /// Every getter in this class follows this shape: one provider per consumer kind, chosen by
        /// field, with Get deciding when the factory delegate actually runs.
        /// </summary>
        public IDisposableConsumer<int> GetAdministratorsConsumer()
        {
            return _administratorsConsumerProvider.Get();
        }

        public IDisposableConsumer<string> GetSharingDomainAllowListConsumer()
        {
            return _sharingDomainAllowListConsumerProvider.Get();
        }

        public IDisposableConsumer<string> GetSharingDomainBlockListConsumer()
        {
            return _sharingDomainBlockListConsumerProvider.Get();
        }

        public IDisposableConsumer<PrincipalPermission> GetPrincipalPermissionConsumer()
        {
            return _principalPermissionsConsumerProvider.Get();
        }

        public IDisposableConsumer<SpoGroupMembership> GetSpoGroupMembershipConsumer()
        {
            return _spoGroupMembershipsConsumerProvider.Get();
        }

        public IDisposableConsumer<SpoGroupPermission> GetSpoGroupPermissionConsumer()
        {
            return _spoGroupPermissionsConsumerProvider.Get();
        }

        public IDisposableConsumer<SpoGroup> GetSpoGroupsConsumer()
        {
            return _spoGroupsConsumerProvider.Get();
        }

        public IDisposableConsumer<SpoObject> GetSpoObjectConsumer()
        {
            return _spoObjectsConsumerProvider.Get();
        }

        public IDisposableConsumer<SharingLink> GetSharingLinkConsumer()
        {
            return _sharingLinksConsumerProvider.Get();
        }

        public IDisposableConsumer<SharingLinkMembership> GetSharingLinkMembershipConsumer()
        {
            return _sharingLinkMembershipsConsumerProvider.Get();
        }

        public IDisposableConsumer<ObjectsSubtreeInfo> GetObjectsSubtreeInfoConsumer()
        {
            return _objectsSubtreeInfoConsumerProvider.Get();
        }

        public IDisposableConsumer<EffectivePrincipalPermission> GetEffectivePrincipalPermissionsConsumer()
        {
            return _effectivePrincipalPermissionsConsumerProvider.Get();
        }

        /// <summary>
        /// Follows a different order from the fields and constructor, but every one of the twelve
        /// providers is disposed here, and any new provider added to the class must also be added
        /// to this list.
        /// </summary>
        public void Dispose()
        {
            // If one provider's Dispose throws, the providers after it and the target are not
            // disposed, because there is no try/finally here.
            _administratorsConsumerProvider.Dispose();
            _sharingDomainAllowListConsumerProvider.Dispose();
            _sharingDomainBlockListConsumerProvider.Dispose();
            _spoGroupsConsumerProvider.Dispose();
            _spoObjectsConsumerProvider.Dispose();
            _spoGroupMembershipsConsumerProvider.Dispose();
            _spoGroupPermissionsConsumerProvider.Dispose();
            _principalPermissionsConsumerProvider.Dispose();
            _objectsSubtreeInfoConsumerProvider.Dispose();
            _effectivePrincipalPermissionsConsumerProvider.Dispose();
            _sharingLinksConsumerProvider.Dispose();
            _sharingLinkMembershipsConsumerProvider.Dispose();
            // Comes after all providers, so the consumers taken from the target are released
            // before the target itself.
            _target.Dispose();
        }

        /// <summary>
        /// The two string consumers (allow list and block list) share the same generic type, so
        /// only the field name tells them apart; swapping two of these fields in a getter would
        /// still compile.
        /// </summary>
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<int>> _administratorsConsumerProvider;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<string>> _sharingDomainAllowListConsumerProvider;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<string>> _sharingDomainBlockListConsumerProvider;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<SpoGroup>> _spoGroupsConsumerProvider;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<SpoObject>> _spoObjectsConsumerProvider;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<SpoGroupMembership>> _spoGroupMembershipsConsumerProvider;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<SpoGroupPermission>> _spoGroupPermissionsConsumerProvider;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<PrincipalPermission>> _principalPermissionsConsumerProvider;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<ObjectsSubtreeInfo>> _objectsSubtreeInfoConsumerProvider;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<EffectivePrincipalPermission>> _effectivePrincipalPermissionsConsumerProvider;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<SharingLink>> _sharingLinksConsumerProvider;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<SharingLinkMembership>> _sharingLinkMembershipsConsumerProvider;

        /// <summary>
        /// The wrapped writer; every provider factory and SetMetrics use it, and Dispose releases
        /// it last.
        /// </summary>
        private readonly ISiteCollectionWriter _target;
    }
}
