// Written from its callers (171 ConfigurationSynchronizer; 147 AuditedItemFactoryProvider,
// AuditItemFactorySiteDataHolder): the factory of the on-premises audit-item tree. It makes each item
// of a farm object with the state, log retention, time and default operations it was set up with.
using System;
using System.Collections.Generic;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Services.Interfaces;
using EllaVan.SharePoint.Audit.Services.Interfaces;
using SecurityOperations = Ellavan.Spa.Services.Interfaces.SecurityOperations;

namespace Ellavan.Spa.Core.Audit
{
    public interface IDateTimeProvider
    {
        DateTime Now { get; }
    }

    /// <summary>The clock.</summary>
    public class DateTimeProvider : IDateTimeProvider
    {
        public DateTime Now => DateTime.Now;
    }

    /// <summary>One time for everything made from it.</summary>
    public class FixedDateTimeProvider : IDateTimeProvider
    {
        public FixedDateTimeProvider(DateTime now)
        {
            Now = now;
        }

        public DateTime Now { get; }
    }

    public interface IAuditItemFactory
    {
        SnapshotAuditItem Create();

        FarmAuditItem Create(Farm farm);

        WebAppAuditItem Create(WebApplication webApplication);

        SiteAuditItem Create(Site site, bool includeTitle, bool includeStatistics);

        WebAuditItem Create(WebSiteConfiguration webSiteConfiguration, bool enableAlerts);
    }

    /// <summary>The operations audited when content auditing is on.</summary>
    public static class AuditItemDefaultOperations
    {
        private static readonly AuditOperation[] ContentOperations =
        {
            AuditOperation.CheckOut, AuditOperation.CheckIn, AuditOperation.Delete, AuditOperation.Update,
            AuditOperation.ProfileChange, AuditOperation.ChildDelete, AuditOperation.SchemaChange,
            AuditOperation.Undelete, AuditOperation.Copy, AuditOperation.Move
        };

        public static SiteOperationsModel GetDefaultSiteOperations()
        {
            return new SiteOperationsModel { Operations = new HashSet<AuditOperation>(ContentOperations) };
        }

        /// <summary>A web audits its views only (the content operations stand on its site collection).</summary>
        public static WebOperationsModel GetDefaultWebOperations()
        {
            return new WebOperationsModel
            {
                AuditView = new AuditOperationModel<bool, WebLevelViewWebOperationFilters> { Operation = true, OperationFilter = WebLevelViewWebOperationFilters.CheckedOutFileOpen }
            };
        }
    }

    public class AuditItemFactory : IAuditItemFactory
    {
        private readonly AuditItemState _state;
        private readonly int _auditLogTrimmingRetention;
        private readonly IDateTimeProvider _dateTimeProvider;

        public AuditItemFactory(AuditItemState state, int auditLogTrimmingRetention, IDateTimeProvider dateTimeProvider)
        {
            _state = state;
            _auditLogTrimmingRetention = auditLogTrimmingRetention;
            _dateTimeProvider = dateTimeProvider ?? throw new ArgumentNullException(nameof(dateTimeProvider));
        }

        /// <summary>The operations a new site collection gets (none until assigned).</summary>
        public SiteOperationsModel SiteDefaultOperations { get; } = new SiteOperationsModel();

        /// <summary>The operations a new web gets (none until assigned).</summary>
        public WebOperationsModel WebDefaultOperations { get; } = new WebOperationsModel();

        /// <summary>The security audited on the site collections of Central Administration.</summary>
        public SecurityOperations SiteCentralAdministrationSecurity { get; set; }

        public SnapshotAuditItem Create()
        {
            return Status(new SnapshotAuditItem());
        }

        public FarmAuditItem Create(Farm farm)
        {
            return new FarmAuditItem { Id = farm.Id, Title = farm.Name };
        }

        public WebAppAuditItem Create(WebApplication webApplication)
        {
            return Status(new WebAppAuditItem { Id = webApplication.Id, Url = webApplication.Url, Title = webApplication.Name, IsCentralAdministration = webApplication.IsCentralAdministration });
        }

        public SiteAuditItem Create(Site site, bool includeTitle, bool includeStatistics)
        {
            var item = Status(new SiteAuditItem
            {
                Id = site.Id,
                Url = site.Url,
                Title = includeTitle ? site.Title : null,
                AuditLogTrimmingRetention = _auditLogTrimmingRetention,
                Security = SiteDefaultOperations.SecurityOperations
            });
            item.Operations.UnionWith(SiteDefaultOperations.Operations);
            return item;
        }

        public WebAuditItem Create(WebSiteConfiguration webSiteConfiguration, bool enableAlerts)
        {
            var item = Status(new WebAuditItem
            {
                Id = webSiteConfiguration.Id,
                Url = webSiteConfiguration.Url,
                Title = webSiteConfiguration.Title,
                ParentWebId = webSiteConfiguration.ParentWebId,
                Security = WebDefaultOperations.SecurityOperations,
                AuditView = WebDefaultOperations.AuditView?.Clone() ?? new AuditOperationModel<bool, WebLevelViewWebOperationFilters>()
            });
            item.Operations.UnionWith(WebDefaultOperations.Operations);
            return item;
        }

        private T Status<T>(T item) where T : MonitoredAuditItem
        {
            item.Status.State = _state;
            item.Status.Changed = _dateTimeProvider.Now;
            return item;
        }
    }
}
