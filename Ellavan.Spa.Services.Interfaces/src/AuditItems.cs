// Written from its callers (171 ConfigurationService, ConfigurationSynchronizer, StoreEventsTask,
// SynchronizationTaskHelper; 147's service-side usage-statistics collector): the on-premises audit-item
// tree of a farm (farm, web applications, site collections, webs, lists, list items) with the state of
// each item's audit, as the instance keeps it and hands it over its configuration contract. The files
// name it under Ellavan.Spa.Services.Interfaces; the factory and tree builders that make it stand in
// Ellavan.Spa.Core. Only the members called.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using EllaVan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Services.Interfaces
{
    /// <summary>Where an item's audit stands.</summary>
    [DataContract]
    public enum AuditItemState
    {
        [EnumMember] Unknown,
        [EnumMember] NotAudited,
        [EnumMember] Pending,
        /// <summary>Chosen for audit; not yet sent to SharePoint.</summary>
        [EnumMember] Turning,
        [EnumMember] Enabling,
        [EnumMember] Enabled,
        [EnumMember] Updating,
        [EnumMember] Monitored,
        [EnumMember] Removing,
        [EnumMember] Disabling,
        [EnumMember] RemoteDisabling
    }

    /// <summary>The security changes audited on a site collection.</summary>
    [Flags]
    [DataContract]
    public enum SecurityOperations
    {
        [EnumMember] None = 0,
        [EnumMember] SecurityChange = 1,
        [EnumMember] GroupChange = 2,
        [EnumMember] PermissionLevelChange = 4,
        [EnumMember] All = SecurityChange | GroupChange | PermissionLevelChange
    }

    /// <summary>Which views of a web are audited (the instance and the statistics collector name them differently).</summary>
    [Flags]
    [DataContract]
    public enum WebLevelViewWebOperationFilters
    {
        [EnumMember] None = 0,
        [EnumMember] CheckedOutFileOpen = 1,
        [EnumMember] SubwebView = 2,
        ApplyToWebOnly = CheckedOutFileOpen,
        ApplyToChildSubsitesOnly = SubwebView
    }

    /// <summary>One audited operation and the filter it applies with.</summary>
    [DataContract]
    public class AuditOperationModel<TOperation, TFilter>
    {
        [DataMember] public TOperation Operation { get; set; }
        [DataMember] public TFilter OperationFilter { get; set; }

        public AuditOperationModel<TOperation, TFilter> Clone()
        {
            return (AuditOperationModel<TOperation, TFilter>)MemberwiseClone();
        }
    }

    /// <summary>The operations audited on a site collection by default.</summary>
    [DataContract]
    public class SiteOperationsModel
    {
        [DataMember] public HashSet<Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation> Operations { get; set; } = new HashSet<Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation>();
        [DataMember] public SecurityOperations SecurityOperations { get; set; }

        public void Assign(SiteOperationsModel other)
        {
            Operations = new HashSet<Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation>(other.Operations);
            SecurityOperations = other.SecurityOperations;
        }
    }

    /// <summary>The operations audited on a web by default, with its view audit.</summary>
    [DataContract]
    public class WebOperationsModel : SiteOperationsModel
    {
        [DataMember] public AuditOperationModel<bool, WebLevelViewWebOperationFilters> AuditView { get; set; } = new AuditOperationModel<bool, WebLevelViewWebOperationFilters>();

        public void Assign(WebOperationsModel other)
        {
            base.Assign(other);
            AuditView = other.AuditView?.Clone();
        }
    }

    /// <summary>An operation and the errors SharePoint reported when it was set.</summary>
    [DataContract]
    public class OperationStatus<T>
    {
        public OperationStatus(T operation)
        {
            Operation = operation;
        }

        [DataMember] public T Operation { get; set; }
        [DataMember] public List<string> ErrorMessages { get; set; } = new List<string>();
    }

    [DataContract]
    public class AuditOperationStatus : OperationStatus<Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation>
    {
        public AuditOperationStatus(Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation operation)
            : base(operation)
        {
        }
    }

    /// <summary>What one side (added or removed settings) of the last set-audit call did to an item.</summary>
    [DataContract]
    public class OperationsUpdateResult
    {
        [DataMember] public List<AuditOperationStatus> Operations { get; set; } = new List<AuditOperationStatus>();
        [DataMember] public List<OperationStatus<SecurityOperations>> SecurityOperations { get; set; } = new List<OperationStatus<SecurityOperations>>();
        [DataMember] public OperationStatus<bool> ViewOperation { get; set; }
        [DataMember] public OperationStatus<int> AuditLogRetention { get; set; }
        /// <summary>Why the object itself could not be reached (171 ConfigurationService.UpdateErrors); null when it was.</summary>
        [DataMember] public string ObjectError { get; set; }

        public bool IsContainsError()
        {
            return !string.IsNullOrEmpty(ObjectError)
                || Operations.Any(_ => _.ErrorMessages.Count > 0)
                || SecurityOperations.Any(_ => _.ErrorMessages.Count > 0)
                || (ViewOperation != null && ViewOperation.ErrorMessages.Count > 0)
                || (AuditLogRetention != null && AuditLogRetention.ErrorMessages.Count > 0);
        }

        public void Clear()
        {
            Operations.Clear();
            SecurityOperations.Clear();
            ViewOperation = null;
            AuditLogRetention = null;
            ObjectError = null;
        }
    }

    [DataContract]
    public class LastUpdateResult
    {
        [DataMember] public OperationsUpdateResult AddedConfiguration { get; set; } = new OperationsUpdateResult();
        [DataMember] public OperationsUpdateResult RemovedConfiguration { get; set; } = new OperationsUpdateResult();

        public void Clear()
        {
            AddedConfiguration.Clear();
            RemovedConfiguration.Clear();
        }
    }

    /// <summary>The state of an item's audit and the outcome of the last set-audit call for it.</summary>
    [DataContract]
    public class AuditItemStatus
    {
        [DataMember] public AuditItemState State { get; set; }
        /// <summary>When the item was last turned to its state.</summary>
        [DataMember] public DateTime Changed { get; set; }
        [DataMember] public LastUpdateResult LastUpdateResult { get; set; } = new LastUpdateResult();
    }

    /// <summary>An item of the tree: its id, url, title and children.</summary>
    [DataContract]
    [KnownType(typeof(FarmAuditItem))]
    [KnownType(typeof(WebAppAuditItem))]
    [KnownType(typeof(SiteAuditItem))]
    [KnownType(typeof(WebAuditItem))]
    [KnownType(typeof(ListAuditItem))]
    [KnownType(typeof(ListItemAuditItem))]
    [KnownType(typeof(SnapshotAuditItem))]
    public abstract class AuditItem
    {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Url { get; set; }
        [DataMember] public string Title { get; set; }

        /// <summary>The direct children.</summary>
        public virtual IEnumerable<AuditItem> Children => Enumerable.Empty<AuditItem>();

        /// <summary>True when nothing is audited on the item and it has no children.</summary>
        public virtual bool IsEmpty => !Children.Any();

        /// <summary>Calls the action on this item and every descendant of type T.</summary>
        public void Traverse<T>(Action<T> action) where T : AuditItem
        {
            if (this is T item)
                action(item);
            foreach (var child in Children.ToList())
                child.Traverse(action);
        }

        /// <summary>This item and the descendants of type T that match.</summary>
        public IEnumerable<T> FindChildIf<T>(Func<T, bool> predicate) where T : AuditItem
        {
            var result = new List<T>();
            Traverse<T>(item =>
            {
                if (predicate(item))
                    result.Add(item);
            });
            return result;
        }

        /// <summary>Removes, depth first, the descendants of type T that match.</summary>
        public void RemoveChildIf<T>(Func<T, bool> predicate) where T : AuditItem
        {
            foreach (var child in Children.ToList())
                child.RemoveChildIf(predicate);
            RemoveChildren(child => child is T item && predicate(item));
        }

        protected virtual void RemoveChildren(Func<AuditItem, bool> predicate)
        {
        }

        public AuditItem CloneItem()
        {
            return DataContractClone(this);
        }

        internal static T DataContractClone<T>(T item) where T : class
        {
            if (item == null)
                return null;
            var serializer = new DataContractSerializer(item.GetType());
            using (var stream = new System.IO.MemoryStream())
            {
                serializer.WriteObject(stream, item);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }

    /// <summary>An item whose audit SharePoint sets (and reports back on).</summary>
    [DataContract]
    public abstract class MonitoredAuditItem : AuditItem
    {
        [DataMember] public AuditItemStatus Status { get; set; } = new AuditItemStatus();
        [DataMember] public HashSet<Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation> Operations { get; set; } = new HashSet<Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation>();

        public override bool IsEmpty => Operations.Count == 0 && base.IsEmpty;

        /// <summary>Drops the operations set on the item (its audit is off).</summary>
        public virtual void ClearMonitoredOperations()
        {
            Operations.Clear();
        }

        public bool IsAudited()
        {
            return Status.State == AuditItemState.Monitored || Status.State == AuditItemState.Enabled || Status.State == AuditItemState.Updating;
        }
    }

    /// <summary>An item with security audit (site collections; webs keep None).</summary>
    [DataContract]
    public abstract class SharePointAuditItem : MonitoredAuditItem
    {
        [DataMember] public SecurityOperations Security { get; set; }

        public override bool IsEmpty => Security == SecurityOperations.None && base.IsEmpty;

        public override void ClearMonitoredOperations()
        {
            base.ClearMonitoredOperations();
            Security = SecurityOperations.None;
        }
    }

    /// <summary>The state-in-time snapshot item of the farm.</summary>
    [DataContract]
    public class SnapshotAuditItem : MonitoredAuditItem
    {
    }

    [DataContract]
    public class FarmAuditItem : AuditItem
    {
        [DataMember] public List<WebAppAuditItem> WebApps { get; set; } = new List<WebAppAuditItem>();
        [DataMember] public SnapshotAuditItem Snapshot { get; set; }
        /// <summary>The error of the last set-audit call as a whole; null when it went through.</summary>
        [DataMember] public string LastUpdateResult { get; set; }

        public override IEnumerable<AuditItem> Children => Snapshot == null ? WebApps.Cast<AuditItem>() : WebApps.Cast<AuditItem>().Concat(new AuditItem[] { Snapshot });

        protected override void RemoveChildren(Func<AuditItem, bool> predicate)
        {
            WebApps.RemoveAll(_ => predicate(_));
        }

        public FarmAuditItem Clone()
        {
            return DataContractClone(this);
        }

        /// <summary>True when any monitored item of the tree holds an error of the last set-audit call.</summary>
        public bool IsContainsError()
        {
            return !string.IsNullOrEmpty(LastUpdateResult)
                || FindChildIf<MonitoredAuditItem>(_ => _.Status.LastUpdateResult.AddedConfiguration.IsContainsError() || _.Status.LastUpdateResult.RemovedConfiguration.IsContainsError()).Any();
        }

        /// <summary>Drops the SharePoint items that audit nothing and hold nothing.</summary>
        public void RemoveEmptySharePointChilds()
        {
            RemoveChildIf<SharePointAuditItem>(_ => _.IsEmpty);
        }

        /// <summary>The items of the tree by their keys.</summary>
        public AuditConfigurationList ToList()
        {
            var result = new AuditConfigurationList { Snapshot = Snapshot };
            foreach (var webApp in WebApps)
            {
                foreach (var site in webApp.Sites)
                {
                    var siteKey = new SiteKey(site.Id, webApp.Id) { Url = site.Url };
                    result.Sites[siteKey] = site;
                    foreach (var web in site.Webs)
                    {
                        var webKey = new WebSiteKey { SiteKey = siteKey, Id = web.Id };
                        result.WebSites[webKey] = web;
                        foreach (var list in web.Lists)
                        {
                            var listKey = new ListKey { WebSiteKey = webKey, Id = list.Id };
                            result.Lists[listKey] = list;
                            foreach (var listItem in list.Items)
                                result.ListItems[new ListItemKey { ListKey = listKey, Id = listItem.ItemId }] = listItem;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This tree merged onto another: the items of both, and for an item in both, this tree's
        /// settings. With respectStatus the other tree's state of an item in both is kept; the merger
        /// (may be null) copies the other tree's item properties it keeps.
        /// </summary>
        public FarmAuditItem Merge(FarmAuditItem other, bool respectStatus, CustomPropertyMerger merger)
        {
            var result = Clone();
            if (other == null)
                return result;
            if (result.Snapshot == null)
                result.Snapshot = other.Snapshot;
            foreach (var otherWebApp in other.WebApps)
            {
                var webApp = result.WebApps.FirstOrDefault(_ => _.Id == otherWebApp.Id);
                if (webApp == null)
                {
                    result.WebApps.Add(otherWebApp);
                    continue;
                }
                foreach (var otherSite in otherWebApp.Sites)
                {
                    var site = webApp.Sites.FirstOrDefault(_ => _.Id == otherSite.Id);
                    if (site == null)
                    {
                        webApp.Sites.Add(otherSite);
                        continue;
                    }
                    MergeItem(site, otherSite, respectStatus, merger);
                    foreach (var otherWeb in otherSite.Webs)
                    {
                        var web = site.Webs.FirstOrDefault(_ => _.Id == otherWeb.Id);
                        if (web == null)
                            site.Webs.Add(otherWeb);
                        else
                            MergeItem(web, otherWeb, respectStatus, merger);
                    }
                }
            }
            return result;
        }

        private static void MergeItem(MonitoredAuditItem item, MonitoredAuditItem other, bool respectStatus, CustomPropertyMerger merger)
        {
            if (respectStatus)
                item.Status.State = other.Status.State;
            merger?.Merge(item, other);
        }
    }

    [DataContract]
    public class WebAppAuditItem : SharePointAuditItem
    {
        [DataMember] public List<SiteAuditItem> Sites { get; set; } = new List<SiteAuditItem>();
        [DataMember] public bool IsCentralAdministration { get; set; }

        public override IEnumerable<AuditItem> Children => Sites;

        protected override void RemoveChildren(Func<AuditItem, bool> predicate)
        {
            Sites.RemoveAll(_ => predicate(_));
        }
    }

    [DataContract]
    public class SiteAuditItem : SharePointAuditItem
    {
        /// <summary>The webs of the site collection (the root web and its subwebs, by ParentWebId).</summary>
        [DataMember] public HashSet<WebAuditItem> Webs { get; set; } = new HashSet<WebAuditItem>();
        /// <summary>Days SharePoint keeps the site collection's audit log; 0 for none set.</summary>
        [DataMember] public int AuditLogTrimmingRetention { get; set; }
        /// <summary>When the last content event of the site collection was read (MinValue: none yet).</summary>
        [DataMember] public DateTime LastAuditEventTime { get; set; }
        /// <summary>When the last security event of the site collection was read.</summary>
        [DataMember] public DateTime LastSecurityEventTime { get; set; }
        /// <summary>When the last view event of the site collection was read.</summary>
        [DataMember] public DateTime LastViewEventTime { get; set; }

        public override IEnumerable<AuditItem> Children => Webs;

        protected override void RemoveChildren(Func<AuditItem, bool> predicate)
        {
            Webs.RemoveWhere(_ => predicate(_));
        }
    }

    [DataContract]
    public class WebAuditItem : SharePointAuditItem
    {
        /// <summary>Guid.Empty for the root web.</summary>
        [DataMember] public Guid ParentWebId { get; set; }
        [DataMember] public AuditOperationModel<bool, WebLevelViewWebOperationFilters> AuditView { get; set; } = new AuditOperationModel<bool, WebLevelViewWebOperationFilters>();
        [DataMember] public List<ListAuditItem> Lists { get; set; } = new List<ListAuditItem>();

        public override IEnumerable<AuditItem> Children => Lists;

        public override bool IsEmpty => !AuditView.Operation && base.IsEmpty;

        public override void ClearMonitoredOperations()
        {
            base.ClearMonitoredOperations();
            AuditView = new AuditOperationModel<bool, WebLevelViewWebOperationFilters>();
        }

        protected override void RemoveChildren(Func<AuditItem, bool> predicate)
        {
            Lists.RemoveAll(_ => predicate(_));
        }
    }

    [DataContract]
    public class ListAuditItem : MonitoredAuditItem
    {
        [DataMember] public List<ListItemAuditItem> Items { get; set; } = new List<ListItemAuditItem>();

        public override IEnumerable<AuditItem> Children => Items;

        protected override void RemoveChildren(Func<AuditItem, bool> predicate)
        {
            Items.RemoveAll(_ => predicate(_));
        }
    }

    [DataContract]
    public class ListItemAuditItem : MonitoredAuditItem
    {
        /// <summary>The item's number in its list.</summary>
        [DataMember] public int ItemId { get; set; }
    }

    /// <summary>The items of a tree by their keys (FarmAuditItem.ToList).</summary>
    public class AuditConfigurationList
    {
        public Dictionary<SiteKey, SiteAuditItem> Sites { get; } = new Dictionary<SiteKey, SiteAuditItem>();
        public Dictionary<WebSiteKey, WebAuditItem> WebSites { get; } = new Dictionary<WebSiteKey, WebAuditItem>();
        public Dictionary<ListKey, ListAuditItem> Lists { get; } = new Dictionary<ListKey, ListAuditItem>();
        public Dictionary<ListItemKey, ListItemAuditItem> ListItems { get; } = new Dictionary<ListItemKey, ListItemAuditItem>();
        public SnapshotAuditItem Snapshot { get; set; }
    }

    /// <summary>The audit-item tree of the farm the instance monitors.</summary>
    [DataContract]
    public class MonitoredConfiguration
    {
        [DataMember] public FarmAuditItem Farm { get; set; }

        public MonitoredConfiguration Clone()
        {
            return new MonitoredConfiguration { Farm = Farm?.Clone() };
        }
    }

    /// <summary>An item before and after a change.</summary>
    public class ChangeItem<T>
    {
        public T OldValue { get; set; }
        public T NewValue { get; set; }
    }

    /// <summary>Copies, on a merge, the properties of the other tree's item that the instance keeps (the last event times).</summary>
    public class CustomPropertyMerger
    {
        public virtual void Merge(MonitoredAuditItem item, MonitoredAuditItem other)
        {
            if (item is SiteAuditItem site && other is SiteAuditItem otherSite)
            {
                site.LastAuditEventTime = otherSite.LastAuditEventTime;
                site.LastSecurityEventTime = otherSite.LastSecurityEventTime;
                site.LastViewEventTime = otherSite.LastViewEventTime;
            }
        }
    }
}
