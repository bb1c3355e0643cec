/*
 * Partitions a sequence of objects into clusters, each rooted at an object with unique permissions
 * and holding the objects that inherit from it. Get walks the input once, in order, and HandleNext
 * routes each object by two lookups. One is the cluster already registered for its parent in
 * _containerById. The other is any clusters parked in _listItemsByListId under its own id because
 * its children arrived first. Children seen before their parent wait in fake clusters that are not
 * returned themselves. Get may run only once, since the maps and the result list belong to that
 * single pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.SiteCollection
{
    internal class ObjectClusterBuilder : IProvider<IEnumerable<ObjectCluster>>
    {
        private readonly IEnumerable<SpoObject> _all;
        private readonly List<ObjectCluster> _resultList;
        /// <summary>
        /// Maps the id of each site, list or folder placed so far to the cluster its children
        /// should join; merges repoint these entries.
        /// </summary>
        private readonly Dictionary<int, ObjectCluster> _containerById;
        /// <summary>
        /// Holds, per parent id, the clusters built for objects that arrived before that parent;
        /// entries stay after they are merged.
        /// </summary>
        private readonly Dictionary<int, HashSet<ObjectCluster>> _listItemsByListId;
        private bool _isFirstCall;

        public ObjectClusterBuilder(IEnumerable<SpoObject> all)
        {
            _all = Throw.IfNullElseReturn(all, nameof(all));
            _resultList = new List<ObjectCluster>();
            _containerById = new Dictionary<int, ObjectCluster>();
            _listItemsByListId = new Dictionary<int, HashSet<ObjectCluster>>();
        }

        public IEnumerable<ObjectCluster> Get()
        {
            ThrowIfCalled();

            foreach (var next in _all)
            {
                HandleNext(next);
            }

            // The builder's own list is returned, holding only clusters created by AddContainer.
            return _resultList;
        }

        private void HandleNext(SpoObject next)
        {
            // Both lookups run before the object is placed, so they see only what earlier objects
            // registered.
            var container = GetContainerForObjectOrNull(next);
            var listItems = GetListItemsForObjectOrNull(next);

            switch (next)
            {
                // The object has unique permissions and it doesn't contain list items.
                case var _ when next.HasUniquePermissions && listItems == null:
                {
                    // An object with unique permissions always starts a new returned cluster and
                    // becomes its root, whatever its parent's cluster holds.
                    var foundContainer = AddContainer();
                    AddObjectToContainer(next, foundContainer);
                    break;
                }

                // The object has unique permissions and it contains list items.
                case var _ when next.HasUniquePermissions && listItems != null:
                {
                    var foundContainer = AddContainer();
                    AddObjectToContainer(next, foundContainer);
                    // Clusters parked under this object's id are folded in. For example, folder 5
                    // seen before its list 3 sat in a fake cluster under key 3; it now joins the
                    // list's cluster, and _containerById[5] points here.
                    AddContainerToMap(next, foundContainer, listItems);
                    break;
                }

                // An item doesn't have unique permissions, there is no container for its parent and
                // this item doesn't contain list items.
                case {HasUniquePermissions: false} when container == null && listItems == null:
                {
                    // With no cluster for the parent yet, the object goes into a fake cluster that
                    // is parked under its parent id until that parent arrives.
                    var fakeContainer = AddFakeContainer();
                    AddObjectToContainer(next, fakeContainer);
                    AddContainerToMap(next, fakeContainer);
                    break;
                }

                // An item doesn't have unique permissions, there is no container for its parent and
                // this item contains list items.
                case {HasUniquePermissions: false} when container == null && listItems != null:
                    var fakeContainerForListsItems = AddFakeContainer();
                    AddObjectToContainer(next, fakeContainerForListsItems);
                    AddContainerToMap(next, fakeContainerForListsItems);
                    // The fake cluster also absorbs the clusters waiting on this object, so the
                    // whole chain moves together when the parent shows up.
                    AddContainerToMap(next, fakeContainerForListsItems, listItems);
                    break;

                // The parent has a container.
                // This item doesn't have unique permissions and it doesn't contain list items.
                case {HasUniquePermissions: false} when container != null && listItems == null:
                    AddObjectToContainer(next, container);
                    break;

                // The parent has a container.
                // This item doesn't have unique permissions but it contains list items.
                // Hence, we need to merge the list items into the container.
                case {HasUniquePermissions: false} when container != null && listItems != null:
                    // The parked clusters join the parent's cluster directly, since this object
                    // inherits from that parent.
                    AddObjectToContainer(next, container);
                    AddContainerToMap(next, container, listItems);
                    break;
            }
        }

        private ObjectCluster GetContainerForObjectOrNull(SpoObject spoObject)
        {
            // An object with unique permissions never joins its parent's cluster, so no lookup is
            // made.
            if (spoObject.HasUniquePermissions)
                return null;

            // Only sites, lists and folders are registered in _containerById, so a parent of
            // another type finds nothing here.
            return _containerById.TryGetValue(spoObject.ParentId, null);
        }

        private HashSet<ObjectCluster> GetListItemsForObjectOrNull(SpoObject spoObject)
        {
            // Objects of type ListItem or ListItemFile are not checked for parked clusters.
            if (spoObject.Type == SpoObjectType.ListItem || spoObject.Type == SpoObjectType.ListItemFile)
                return null;

            return _listItemsByListId.TryGetValue(spoObject.Id, null);
        }

        private ObjectCluster AddContainer()
        {
            var result = new ObjectCluster();

            _resultList.Add(result);

            return result;
        }

        private ObjectCluster AddFakeContainer()
        {
            // Unlike AddContainer, this cluster is not added to the result list. Its contents
            // reach Get's result only through a later merge into a returned cluster.
            return new ObjectCluster();
        }

        private void AddObjectToContainer(SpoObject spoObject, ObjectCluster container)
        {
            container.AddObject(spoObject);

            // Only these three types are registered, matching the parent lookups; a later object
            // with the same id overwrites the entry.
            if (spoObject.Type == SpoObjectType.Site || spoObject.Type == SpoObjectType.List || spoObject.Type == SpoObjectType.ListItemFolder)
                _containerById[spoObject.Id] = container;
        }

        private void AddContainerToMap(SpoObject listDto, ObjectCluster container)
        {
            // The key is the object's parent id, so the cluster waits for that parent; several
            // fake clusters can wait under one key.
            if (!_listItemsByListId.TryGetValue(listDto.ParentId, out var listItems))
            {
                listItems = new HashSet<ObjectCluster>();
                _listItemsByListId[listDto.ParentId] = listItems;
            }

            listItems.Add(container);
        }

        private void AddContainerToMap(SpoObject listDto, ObjectCluster container, HashSet<ObjectCluster> listItems)
        {
            ObjectCluster listItem = default;

            // Each parked cluster is merged in turn; an empty set changes nothing.
            foreach (var next in listItems)
            {
                listItem = next;
                MergeContainers(container, listItem);
            }
        }

        private void MergeContainers(
            ObjectCluster container,
            ObjectCluster listItem)
        {
            container.AddCluster(listItem);

            // Repointing the merged cluster's site, list and folder ids makes later children of
            // those objects join the target cluster rather than the merged one.
            var all = listItem.Sites.Union(listItem.Lists).Union(listItem.Folders);

            foreach (var nextId in all)
            {
                _containerById[nextId] = container;
            }
        }

        private void ThrowIfCalled()
        {
            // The flag is set on the first call, so a second call throws before touching the maps.
            if (_isFirstCall)
                throw new InvalidOperationException("Call Get() only one time.");

            _isFirstCall = true;
        }
    }
}
