/*
 * Routes collected site content to several downstream consumers. Each object goes to the entity
 * consumer, a web site's permission levels go to the level consumer, and each role assignment
 * becomes a principal-permission record. Put may be called repeatedly until Dispose, which
 * computes the site-collection metrics once, hands them to the metrics consumer, and then disposes
 * the calculator and the three disposable consumers. Any Put after Dispose throws
 * ObjectDisposedException.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.Collect.Consumer;
using Ellavan.Spa.Sit.MetricCalculator;
using Ellavan.Spa.Sit.Snapshot.Adapter.Entity;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Sit.Snapshot.Adapter
{
    internal class SharePointObjectConsumerAdapter : ISiteCollectionConsumer
    {        
        private readonly IConsumer<Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common.Level> _levelConsumer;
        private readonly ISharePointUserConsumer _sharePointUserConsumer;
        private readonly IDisposableConsumer<CollectPrincipalPermission> _collectPrincipalPermissionConsumer;
        private readonly IDisposableConsumer<SiteContentObject> _collectEntityConsumer;
        private readonly IDisposableConsumer<PreSiteCollectionMetrics> _metricsConsumer;
        private readonly SiteCollectionMetricCalculators _metricCalculator;

        /// <summary>
        /// Set only after metrics are stored and consumers disposed, so if either step throws the
        /// flag stays false and a later Dispose runs both steps again.
        /// </summary>
        private bool _disposed;

        public SharePointObjectConsumerAdapter(
            IConsumer<Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common.Level> levelConsumer, 
            ISharePointUserConsumer sharePointUserConsumer,
            IDisposableConsumer<SiteContentObject> entityConsumer,
            IDisposableConsumer<CollectPrincipalPermission> principalPermissionConsumer,
            IDisposableConsumer<PreSiteCollectionMetrics> metricsConsumer, 
            SiteCollectionMetricCalculators metricCalculator)
        {
            // These three are not null-checked, so a null one fails only at first use: levels on
            // the first web site, metrics at Dispose.
            _levelConsumer = levelConsumer;   
            _metricsConsumer = metricsConsumer;
            _sharePointUserConsumer = Throw.IfNullElseReturn(sharePointUserConsumer, nameof(sharePointUserConsumer));
            _collectPrincipalPermissionConsumer = Throw.IfNullElseReturn(principalPermissionConsumer, nameof(principalPermissionConsumer)); 
            _collectEntityConsumer = Throw.IfNullElseReturn(entityConsumer, nameof(entityConsumer));
            _metricCalculator = metricCalculator;
        }

        /// <summary>
        /// Handed out as is; this adapter never calls it and does not dispose it.
        /// </summary>
        public ISharePointUserConsumer GetSharePointUserConsumer()
        {
            return _sharePointUserConsumer;
        }

        public void Put(SiteContentObject content)
        {
            ThrowIfDisposed();

            PutLevels(content);
        }

        public void Put(IEnumerable<SiteContentObject> contents)
        {
            ThrowIfDisposed();

            SiteContentObject content = null;

            // Items are handled one by one in sequence order; an empty sequence puts nothing.
            foreach (var item in contents)
            {
                content = item;

                PutLevels(content);
            }
        }


        private void PutLevels(SiteContentObject content)
        {
            // The entity is put before its levels and permissions.
            _collectEntityConsumer.Put(content);

            // Only web sites carry levels; other content skips the level consumer.
            var website = content as STWebSite;

            if (website != null)
            {
                _levelConsumer.Put(website.Levels);
            }

            // Lazy projection enumerated by the permission consumer; three role assignments yield
            // three records, each tied to this content.
            var wssLevelPrincipalPermissions = content.RoleAssignments
                .Select(roleAssignment => new CollectPrincipalPermission(roleAssignment.LevelId, roleAssignment.PrincipalId, content));

            _collectPrincipalPermissionConsumer.Put(wssLevelPrincipalPermissions);
        }

        /// <summary>
        /// Lost from the file; written from the helpers below: the site collection's metrics are
        /// stored once, then the calculator and the consumers are disposed.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Metrics must be calculated before DisposeConsumers disposes the calculator.
            StorePreMetric();
            DisposeConsumers();
            _disposed = true;
        }

        private void StorePreMetric()
        {
            _metricsConsumer.Put(_metricCalculator.Calculate());
        }

        private void DisposeConsumers()
        {
            _metricCalculator.Dispose();       

            _collectEntityConsumer.Dispose();
            _collectPrincipalPermissionConsumer.Dispose();
            _metricsConsumer.Dispose();
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(null);
            }
        }
    }
}
